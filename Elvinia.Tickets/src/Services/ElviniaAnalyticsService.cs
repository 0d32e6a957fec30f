/*
 * Wraps the injected analytics backend in a single FirebaseAnalytics helper, built once at
 * construction, whose logging methods callers use.
 */
using Elvinia.Tickets.Helpers;

namespace Elvinia.Tickets.Services
{
    public class ElviniaAnalyticsService : IElviniaAnalyticsService
    {
        public FirebaseAnalytics FirebaseAnalytics { get; }

        public ElviniaAnalyticsService(IFirebaseAnalyticsService analyticsService)
        {
            FirebaseAnalytics = new FirebaseAnalytics(analyticsService);
        }
    }
}
