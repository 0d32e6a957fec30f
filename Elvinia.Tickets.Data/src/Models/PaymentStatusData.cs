/*
 * Holds payment data from JSON: the card and amount used, the data needed to start a payment, and
 * the resulting payment status.
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class PaymentInfo
    {
        [JsonProperty("cardType")] 
        public string CardType { get; set; }

        [JsonProperty("tenderCategory")] 
        public string TenderCategory { get; set; }

        [JsonProperty("billingValueCents")] 
        public int PaymentAmountInCents { get; set; }

        /// <summary>
        /// Dividing by the decimal literal 100M keeps the cents exact, so 1999 becomes 19.99 rather
        /// than the integer 19.
        /// </summary>
        [JsonIgnore]
        public decimal PaymentAmount => PaymentAmountInCents / 100M;
    }

    public class PaymentInitData
    {
        [JsonProperty("paymentPageUrl")]
        public string PaymentPageUrl { get; set; }

        [JsonProperty("orderId")] 
        public string OrderId { get; set; }

        [JsonProperty("restrictions")] 
        public Restrictions Restrictions { get; set; }

        /// <summary>
        /// Both polling settings are nullable, so a missing key stays null instead of zero.
        /// </summary>
        [JsonProperty("pingTimeoutSecs")]
        public int? StatusPingTimeout { get; set; }

        [JsonProperty("pingTimes")]
        public int? StatusPingRetryCounts { get; set; }
    }

    public class PaymentStatusData
    {
        [JsonProperty("paymentStatus")] 
        public PaymentStatus PaymentStatus { get; set; }
    }
}
