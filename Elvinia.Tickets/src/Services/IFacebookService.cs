/*
 * Facebook SDK contract: login and logout, a tracking-authorisation request, access token status,
 * event logging overloads, and toggles for app events and auto-init. AutoInitEnabled can only be
 * set, not read.
 */
using Elvinia.Tickets.Models;

using System.Threading.Tasks;

namespace Elvinia.Tickets.Services
{
	public interface IFacebookService
	{
		bool CurrentAccessTokenIsActive { get; }
		bool AppEventsEnabled { get; set; }
		bool AutoInitEnabled { set; }

		Task<bool> RequestTrackingAuth();
		Task<FacebookLoginResult> Login();
		void Logout();
		void LogEvent(string eventId);
		void LogEvent(string eventId, string paramName, string value);
		void LogEvent(string eventId, System.Collections.Generic.IDictionary<string, string> parameters);
	}
}
