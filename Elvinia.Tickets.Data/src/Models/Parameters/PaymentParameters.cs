/*
 * Payment step data: order id, payment page URL, payment type and the order's figures and
 * restrictions. StatusPingTimeout and StatusPingRetryCounts are nullable, so null means the caller
 * left them unset.
 */
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Data.Models.Parameters
{
    public class PaymentParameters
    {
        public PaymentType PaymentType { get; set; }

        public string OrderId { get; set; }

        public string PaymentPageUrl { get; set; }

        public bool IsBonusCard { get; set; }

        public int TicketsCount { get; set; }

        public int TotalPrice { get; set; }

        public Restrictions Restrictions { get; set; }

        public int? StatusPingTimeout { get; set; }

        public int? StatusPingRetryCounts { get; set; }
    }
}
