using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    /// <summary>
    /// An amount the bonus card can be recharged with.
    /// </summary>
    public class BonusCardRechargeItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Amount in cents, e.g. 1250 for 12.50.
        /// </summary>
        [JsonProperty("priceInCents")]
        public int PriceInCents { get; set; }
    }
}
