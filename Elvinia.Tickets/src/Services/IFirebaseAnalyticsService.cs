/*
 * Analytics contract: turns collection on or off, records the current screen name, and logs events
 * with no, one or several string parameters.
 */
using System.Collections.Generic;

namespace Elvinia.Tickets.Services
{
	public interface IFirebaseAnalyticsService
	{
		void SetAnalyticsCollectionEnabled(bool enabled);
		void SetCurrentScreen(string screenName);

		void LogEvent(string eventId);
		void LogEvent(string eventId, string paramName, string value);
		void LogEvent(string eventId, IDictionary<string, string> parameters);
	}
}
