/*
 * One transaction in a purchase history. It holds the cinema, the amount, loyalty points redeemed
 * and earned, a type, payment entries and line items. Non-nullable numbers and the date fall back
 * to their defaults when keys are missing. The two lists stay null when their keys are absent.
 */
namespace Elvinia.Tickets.Data.Models
{
    #region --- Using Directives ---
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json;
    #endregion


    public class HistoryItem
    {
        #region --- Properties ---

        [JsonProperty("transactionDate")]
        public DateTimeOffset TransactionDate { get; set; }


        [JsonProperty("cinemaName")]
        public string CinemaName { get; set; }


        /// <summary>
        /// A double amount, unlike Ticket, which stores its price as integer cents.
        /// </summary>
        [JsonProperty("boxOfficeValue")]
        public double BoxOfficeValue { get; set; }


        [JsonProperty("pointsRedeemed")]
        public int PointsRedeemed { get; set; }


        [JsonProperty("pointsEarned")]
        public int PointsEarned { get; set; }


        /// <summary>
        /// Status points are kept separately from the regular points above.
        /// </summary>
        [JsonProperty("statusPointsRedeemed")]
        public int StatusPointsRedeemed { get; set; }


        [JsonProperty("statusPointsEarned")]
        public int StatusPointsEarned { get; set; }


        [JsonProperty("itemName")]
        public string ItemName { get; set; }


        [JsonProperty("movieName")]
        public string MovieName { get; set; }


        /// <summary>
        /// The "type" value must match a HistoryItemType member for deserialization to succeed.
        /// </summary>
        [JsonProperty("type")]
        public HistoryItemType Type { get; set; }


        /// <summary>
        /// Null rather than empty when the key is missing.
        /// </summary>
        [JsonProperty("paymentInfo")]
        public List<PaymentInfo> PaymentInfo { get; set; }


        [JsonProperty("lineItems")]
        public List<HistoryLineItem> LineItems { get; set; }


        [JsonProperty("credit")]
        public int Credit { get; set; }


        [JsonProperty("quantity")]
        public int Quantity { get; set; }

        #endregion
    }
}
