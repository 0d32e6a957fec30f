/*
 * Operation kinds of a user history item. The later names are aliases sharing the values of the
 * eight base members; e.g. Sale, TicketBought and Item are all 0. Code can't tell equal names
 * apart, and ToString may give any of them.
 */
namespace Elvinia.Tickets.Data.Models
{
    /// <summary>
    /// Operation type for UserHistory item
    /// </summary>
    public enum HistoryItemType
    {
        Tickets,
        CanceledTickets,
        Concessions,
        CardRecharge,
        PointsRedeemed,
        PointsExpired,
        AddedManually,
        MovioPoints,

        // The names the app reads for the kinds above
        Sale = Tickets,
        Refund = CanceledTickets,
        Voucher = Concessions,
        Top_Up = CardRecharge,
        Redeem = PointsRedeemed,
        Expiration = PointsExpired,
        Adjustment = AddedManually,
        Credit = MovioPoints,
        TicketBought = Tickets,
        TicketCanceled = CanceledTickets,
        ConcessionBought = Concessions,
        BonusCardRecharged = CardRecharge,
        PointsAdded = AddedManually,
        Item = Tickets,
        Transaction = CardRecharge,
        Concession = Concessions,
        Points = MovioPoints,
    }
}
