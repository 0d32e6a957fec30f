namespace Elvinia.Tickets.Data.Models
{
    /// <summary>
    /// Operation type for UserHistory item
    /// </summary>
    public enum HistoryItemType
    {
        /// <summary>
        /// Tickets is value 0 and therefore the default kind.
        /// </summary>
        Tickets,
        CanceledTickets,
        Concessions,
        CardRecharge,
        PointsRedeemed,
        PointsExpired,
        AddedManually,
        MovioPoints
    }
}
