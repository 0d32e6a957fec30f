// Stand-in for Firebase Analytics, an outside service that can't be had here: the events the app reports
// (the screens among them) are kept in memory for a test to read; the app neither switches collection nor sets
// a current screen, so those calls keep nothing.
using System.Collections.Generic;
using System.Linq;

namespace Elvinia.Tickets.Services
{
    public class DroidFirebaseAnalyticsService : IFirebaseAnalyticsService
    {
        private readonly List<(string Name, IDictionary<string, string> Parameters)> _events = new List<(string, IDictionary<string, string>)>();

        public IReadOnlyList<(string Name, IDictionary<string, string> Parameters)> Events
        {
            get
            {
                lock (_events)
                    return _events.ToArray();
            }
        }

        public void SetAnalyticsCollectionEnabled(bool enabled)
        {
        }

        public void SetCurrentScreen(string screenName)
        {
        }

        public void LogEvent(string eventId)
        {
            LogEvent(eventId, new Dictionary<string, string>());
        }

        public void LogEvent(string eventId, string paramName, string value)
        {
            LogEvent(eventId, new Dictionary<string, string> { [paramName] = value });
        }

        public void LogEvent(string eventId, IDictionary<string, string> parameters)
        {
            lock (_events)
                _events.Add((eventId, parameters?.ToDictionary(p => p.Key, p => p.Value) ?? new Dictionary<string, string>()));
        }
    }
}
