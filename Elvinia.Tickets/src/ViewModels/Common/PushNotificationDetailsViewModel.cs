/*
 * Holds a single settable Id for a push notification.
 */
namespace Elvinia.Tickets.ViewModels.Common
{
    public class PushNotificationDetailsViewModel
    {
		#region Properties

        public string Id { get; set; }

		#endregion
	}
}
