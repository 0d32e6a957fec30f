using System;
using Elvinia.Tickets.Models;

namespace Elvinia.Tickets.Helpers
{
	public static class PushNotificationTypeHelper
	{
		/// <summary>
		/// The type a push carries, by name; an unknown or missing type is General.
		/// </summary>
		public static PushNotificationType ToPushNotificationType(string value)
		{
			return Enum.TryParse(value, true, out PushNotificationType type) ? type : PushNotificationType.General;
		}
	}
}
