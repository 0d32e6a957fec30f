// Stand-in for sign-in with Apple, a sign-in service that can't be had here: it refuses. SignInAsync gives no
// account (the callers' failed sign-in), no sign-in page is ever requested and no callback URL is handled.
using System;
using System.Threading.Tasks;
using Elvinia.Tickets.Models;

namespace Elvinia.Tickets.Services
{
    public class DroidAppleSignInService : IAppleSignInService
    {
        public event EventHandler<string> WebNavigationRequest;

        public bool Callback(string url)
        {
            return false;
        }

        public Task<AppleAccount> SignInAsync()
        {
            return Task.FromResult<AppleAccount>(null);
        }
    }
}
