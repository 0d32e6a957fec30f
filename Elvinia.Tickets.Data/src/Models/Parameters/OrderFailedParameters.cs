/*
 * Carries the payment type and order status of a failed order.
 */
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Data.Models.Parameters
{
    public class OrderFailedParameters
    {
        public PaymentType PaymentType { get; set; }

        public OrderStatus OrderStatus { get; set; }
    }
}
