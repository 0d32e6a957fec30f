/*
 * One query that reports whether the app is registered for notifications.
 */
namespace Elvinia.Tickets.Services {
    public interface INotificationsInterface {
        bool registeredForNotifications();
    }
}
