namespace Elvinia.Tickets.Data.Models
{
    /// <summary>
    /// Implicit ordinals from zero, with NoRestriction first as the default.
    /// </summary>
    public enum ShoppingType
    {
        NoRestriction,
        Online,
        Desk,
        Locked,

        // The names the app reads
        BuyOrReserve = NoRestriction,
        NotAvailable = Locked,
        FreeEntry,
    }
}
