/*
 * Empty view model that adds nothing to ViewModelBase.
 */
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels.Login
{
    public class AccountCreatedViewModel : ViewModelBase
    {
        public AccountCreatedViewModel()
        {
        }
    }
}
