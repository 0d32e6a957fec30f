/*
 * Four payment kinds, valued 0 through 3, plus alias names that share those values, so
 * B2CSaleTickets, Buy and Purchase are all 0.
 */
namespace Elvinia.Tickets.Data.Models.Parameters
{
    public enum PaymentType
    {
        Purchase,
        Redemption,
        Reservation,
        RechargeBonusCard,

        // The names the app reads for the kinds above
        Buy = Purchase,
        Reserve = Reservation,
        RedeemReservation = Redemption,
        GeneralPayment = RechargeBonusCard,
        BonusCardRecharge = RechargeBonusCard,
        B2CSaleTickets = Purchase,
        B2COptionTickets = Reservation,
        B2CSaleOptionTickets = Redemption,
    }
}
