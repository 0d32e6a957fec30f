/*
 * Data for the success screen after an order: payment type, booking, order id, bonus card flag,
 * ticket count and total.
 */
namespace Elvinia.Tickets.Data.Models.Parameters
{
    public class OrderSuccessParameters
    {
        public PaymentType PaymentType { get; set; }

        public Booking Booking { get; set; }

        public string OrderId { get; set; }

        public bool IsBonusCard { get; set; }

        public int TicketsCount { get; set; }

        public int TotalPrice { get; set; }
    }
}
