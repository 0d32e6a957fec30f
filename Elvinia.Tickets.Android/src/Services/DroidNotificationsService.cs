/*
 * Registered with the Forms DependencyService. Reports whether this app may post notifications, as
 * NotificationManagerCompat sees it.
 */
using AndroidX.Core.App;
using Elvinia.Tickets.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(DroidNotificationsService))]
namespace Elvinia.Tickets.Services
{
    public class DroidNotificationsService : INotificationsInterface
    {
        public bool registeredForNotifications()
        {
            return NotificationManagerCompat.From(Android.App.Application.Context).AreNotificationsEnabled();
        }
    }
}
