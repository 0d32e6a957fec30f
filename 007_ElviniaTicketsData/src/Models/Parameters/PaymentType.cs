namespace Elvinia.Tickets.Data.Models.Parameters
{
    /// <summary>
    /// Members take implicit ordinals from zero, so new kinds belong at the end.
    /// </summary>
    public enum PaymentType
    {
        Purchase,
        Redemption,
        Reservation,
        RechargeBonusCard,
    }
}
