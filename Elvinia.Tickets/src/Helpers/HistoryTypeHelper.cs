/*
 * Maps each HistoryItemType to a localized display name and to the icon file used for it in lists.
 * Ticket bought and ticket canceled share one icon, as do points added and MovioPoints.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Resources;

namespace Elvinia.Tickets.Helpers
{
	public static class HistoryTypeHelper
	{
		public static string GetName(this HistoryItemType value)
		{
			switch (value)
			{
				case HistoryItemType.TicketBought:
					return StringResources.History_TicketBought;
				case HistoryItemType.TicketCanceled:
					return StringResources.History_TicketCanceled;
				case HistoryItemType.ConcessionBought:
					return StringResources.History_ConcessionBought;
				case HistoryItemType.BonusCardRecharged:
					return StringResources.History_BonusCardRecharged;
				case HistoryItemType.PointsRedeemed:
					return StringResources.History_PointsRedeemed;
				case HistoryItemType.PointsExpired:
					return StringResources.History_PointsExpired;
				case HistoryItemType.PointsAdded:
					return StringResources.History_PointsAdded;
				case HistoryItemType.MovioPoints:
					return StringResources.History_MovioPoints;
			}

			// Reached for any enum value without a case above, so callers get null for it.
			return null;
		}

		public static string GetIcon(this HistoryItemType value)
		{
			switch (value)
			{
				case HistoryItemType.TicketBought:
				case HistoryItemType.TicketCanceled:
					return "ic_history_ticket.png";
				case HistoryItemType.ConcessionBought:
					return "ic_history_concession.png";
				case HistoryItemType.BonusCardRecharged:
					return "ic_history_bonus_recharged.png";
				case HistoryItemType.PointsRedeemed:
					return "ic_history_points_reedemed.png";
				case HistoryItemType.PointsExpired:
					return "ic_history_points_expired.png";
				case HistoryItemType.PointsAdded:
				case HistoryItemType.MovioPoints:
					return "ic_history_points_added.png";
			}

			return null;
		}
	}
}
