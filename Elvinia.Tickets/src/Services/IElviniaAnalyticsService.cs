/*
 * Exposes a single read-only FirebaseAnalytics property that callers use directly.
 */
namespace Elvinia.Tickets.Services {
    public interface IElviniaAnalyticsService {
        FirebaseAnalytics FirebaseAnalytics { get; }
    }
}
