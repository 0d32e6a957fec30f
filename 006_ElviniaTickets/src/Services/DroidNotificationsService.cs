// Tells the app whether the user allows its notifications, as Android's notification settings say.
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
