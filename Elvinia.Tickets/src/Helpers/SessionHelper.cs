using System;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Helpers
{
	public static class SessionHelper
	{
		/// <summary>
		/// Online sale closes RedSessionTTL seconds before the show.
		/// </summary>
		public static TimeSpan GetTimeRemainingToBookSession(Session session)
		{
			var saleEnd = session.ShowTime - TimeSpan.FromSeconds(session.Restrictions?.RedSessionTTL ?? 0);
			return saleEnd - DateTimeOffset.Now;
		}

		/// <summary>
		/// Seats can be booked online while the session is open for it and its sale has not closed.
		/// </summary>
		public static bool CanBookSeats(Session session)
		{
			var isOpenOnline = session.ShoppingType == ShoppingType.NoRestriction || session.ShoppingType == ShoppingType.Online;
			return isOpenOnline && GetTimeRemainingToBookSession(session) > TimeSpan.Zero;
		}
	}
}
