/*
 * Fetches a reference-type entity T from a push notification details view model.
 */
using System.Threading.Tasks;

namespace Elvinia.Tickets.ViewModels.Common
{
	public interface IPushNotificationDetailsViewModel<T> where T : class
	{
		Task<T> GetPushNotificationEntity(PushNotificationDetailsViewModel pushNotificationDetailsViewModel);
	}
}
