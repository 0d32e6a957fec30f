/*
 * Holds the user's bonus card state as read from JSON by Json.NET, with each property bound by
 * JsonProperty to a camelCase key. Bonus points and the status counts follow the same pattern: a
 * current amount, an amount due to expire, and the date it expires. Keys missing from the JSON
 * leave their defaults: 0, null or DateTime.MinValue.
 */
using System;
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    /// <summary>
    /// The user's bonus card: balance in units, points, free tickets and status levels.
    /// </summary>
    public class BonusBalance
    {
        /// <summary>
        /// This is a float, so a fractional balance from the server is kept.
        /// </summary>
        [JsonProperty("cardBalance")]
        public float CardBalance { get; set; }

        [JsonProperty("cardType")]
        public BonusCardType CardType { get; set; }

        [JsonProperty("cardNumber")]
        public string CardNumber { get; set; }

        /// <summary>
        /// This is a DateTime with no offset, so it holds whatever date and time the JSON gives.
        /// </summary>
        [JsonProperty("bonusCardExpiryDate")]
        public DateTime BonusCardExpiryDate { get; set; }

        [JsonProperty("bonusPoints")]
        public int BonusPoints { get; set; }

        /// <summary>
        /// BonusPointsToExpire and BonusPointsExpiry below pair an amount with its date.
        /// </summary>
        [JsonProperty("bonusPointsToExpire")]
        public int BonusPointsToExpire { get; set; }

        [JsonProperty("bonusPointsExpiry")]
        public DateTime BonusPointsExpiry { get; set; }

        [JsonProperty("freeTickets")]
        public int FreeTickets { get; set; }

        [JsonProperty("blackStatus")]
        public int BlackStatus { get; set; }

        /// <summary>
        /// BlackStatusTotal sits next to BlackStatus and its own amount and date due to expire.
        /// </summary>
        [JsonProperty("blackStatusTotal")]
        public int BlackStatusTotal { get; set; }

        [JsonProperty("blackStatusToExpire")]
        public int BlackStatusToExpire { get; set; }

        [JsonProperty("blackStatusExpiry")]
        public DateTime BlackStatusExpiry { get; set; }

        [JsonProperty("moviePointCardNumber")]
        public string MoviePointCardNumber { get; set; }

        [JsonProperty("unlimitedCardNumber")]
        public string UnlimitedCardNumber { get; set; }
    }
}
