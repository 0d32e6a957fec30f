/*
 * Describes the ticket limits for a session. Restrictions adds the order timing and currency
 * settings that go with them.
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class TicketsRestrictions
    {
        /// <summary>
        /// Each limit is nullable, so a missing key stays null and can be told apart from an
        /// explicit zero.
        /// </summary>
        [JsonProperty("maxBonusCardTickets")]
        public int? MaxBonusCardTickets { get; set; }

        [JsonProperty("maxTickets")]
        public int? MaxTickets { get; set; }

        [JsonProperty("maxReservedTickets")]
        public int? MaxReservedTickets { get; set; }

        [JsonProperty("maxReservedBonusTickets")]
        public int? MaxReservedBonusTickets { get; set; }
    }

    public class Restrictions : TicketsRestrictions
    {
        /// <summary>
        /// The timing values are plain ints, so missing keys read as zero. The yellow and red
        /// values take part in Session.AreEquals.
        /// </summary>
        [JsonProperty("orderTTL")]
        public int OrderTTL { get; set; }
        [JsonProperty("orderPaymentTTL")]
        public int OrderPaymentTTL { get; set; }

        [JsonProperty("yellowSessionTTL")]
        public int YellowSessionTTL { get; set; }
        [JsonProperty("redSessionTTL")]
        public int RedSessionTTL { get; set; }

        /// <summary>
        /// Keeps a second set of limits under "originalRestrictions" next to the inherited ones.
        /// </summary>
        [JsonProperty("originalRestrictions")]
        public TicketsRestrictions OriginalRestrictions { get; set; }

        [JsonProperty("currencyCodeOne")]
        public string PrimaryCurrencyCode { get; set; }

        [JsonProperty("currencyCodeTwo")]
        public string SecundaryCurrencyCode { get; set; }

        /// <summary>
        /// Read from "activateCurrencyTwo" as its own flag; it is not derived from the secondary
        /// code or the conversion factor.
        /// </summary>
        [JsonProperty("activateCurrencyTwo")]
        public bool showSecundaryCurrency { get; set; }

        [JsonProperty("currencyConversionFactor")]
        public float CurrencyConversionFactor { get; set; }
    }
}
