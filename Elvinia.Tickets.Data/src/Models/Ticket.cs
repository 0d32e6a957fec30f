/*
 * Ticket line from JSON. The session time arrives as a raw string and is parsed into
 * SessionStartDate whenever that string is set.
 */
namespace Elvinia.Tickets.Data.Models
{
    #region --- Using Directives ---
    using System;
    using Newtonsoft.Json;
    #endregion


    public class Ticket
    {
        /// <summary>
        /// Keeps the raw text so it can be serialized back unchanged.
        /// </summary>
        private string _sessionStartDateStorage;

        [JsonProperty("movieName")]
        public string MovieName { get; set; }

        [JsonProperty("ticketTypeCode")]
        public string TicketTypeCode { get; set; }

        [JsonProperty("description")]
        public string TicketType { get; set; }

        /// <summary>
        /// The value is in cents, so 1250 represents 12.50.
        /// </summary>
        [JsonProperty("priceInCents")]
        public int Price { get; set; }

        [JsonProperty("sessionDateTimeOffset")]
        public string SessionStartDateStorage
        {
            get => _sessionStartDateStorage;
            // On null, empty or unparsable text, SessionStartDate becomes the default
            // DateTimeOffset, because TryParse sets result to default on failure. Parsing uses the
            // current culture.
            set
            {
                _sessionStartDateStorage = value;
                var result = new DateTimeOffset();
                if (!string.IsNullOrEmpty(_sessionStartDateStorage))
                {
                    DateTimeOffset.TryParse(_sessionStartDateStorage, out result);
                }
                SessionStartDate = result;
            }
        }

        /// <summary>
        /// Excluded from JSON and set only through SessionStartDateStorage, so the two values
        /// cannot drift apart.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset SessionStartDate { get; private set; }
    }
}
