using System;
using Elvinia.Tickets.Models;

namespace Elvinia.Tickets.Helpers
{
	public static class PushNotificationTypeHelper
	{
		/// <summary>
		/// The type a push carries, by name as the server writes it (e.g. MOVIE_DETAILS); an unknown
		/// or missing type is General.
		/// </summary>
		public static PushNotificationType ToPushNotificationType(string value)
		{
			return Enum.TryParse(value?.Replace("_", string.Empty), true, out PushNotificationType type) ? type : PushNotificationType.General;
		}
	}
}
