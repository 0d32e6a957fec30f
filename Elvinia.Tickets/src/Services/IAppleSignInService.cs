/*
 * Apple sign-in contract: SignInAsync yields an account, Callback receives URLs, and
 * WebNavigationRequest carries a string for web navigation.
 */
using System;

using System.Threading.Tasks;

using Elvinia.Tickets.Models;

namespace Elvinia.Tickets.Services
{
	public interface IAppleSignInService
	{
		bool Callback(string url);

		Task<AppleAccount> SignInAsync();

		event EventHandler<string> WebNavigationRequest;
	}
}
