/*
 * Describes one booking as read from JSON by Json.NET: which cinema, session, screen and movie it
 * covers, its price, the flags for its state, and the nested session and ticket data. Each
 * property is bound by JsonProperty to a camelCase key. A key missing from the JSON leaves the
 * property at its default: null for strings and objects, false for flags, and 0 for the price.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    /// <summary>
    /// A booked or reserved set of tickets for one session; IsPaid is false for a reservation.
    /// </summary>
    public class Booking
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        /// <summary>
        /// The booking Id, Code and OrderId are kept as separate fields.
        /// </summary>
        [JsonProperty("orderId")]
        public string OrderId { get; set; }

        [JsonProperty("cinemaId")]
        public string CinemaId { get; set; }

        [JsonProperty("cinemaName")]
        public string CinemaName { get; set; }

        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        /// <summary>
        /// This is a DateTimeOffset, so the start time keeps the offset sent in the JSON.
        /// </summary>
        [JsonProperty("sessionStartDate")]
        public DateTimeOffset SessionStartDate { get; set; }

        [JsonProperty("movieId")]
        public string MovieId { get; set; }

        [JsonProperty("movieName")]
        public string MovieName { get; set; }

        [JsonProperty("screenName")]
        public string ScreenName { get; set; }

        [JsonProperty("posterImage")]
        public string PosterImage { get; set; }

        [JsonProperty("helpInfo")]
        public string HelpInfo { get; set; }

        [JsonProperty("isPaid")]
        public bool IsPaid { get; set; }

        [JsonProperty("isRedemptionInProgress")]
        public bool IsRedemptionInProgress { get; set; }

        [JsonProperty("bonusCardBound")]
        public bool BonusCardBound { get; set; }

        /// <summary>
        /// The total is a whole number of cents, so 1250 means 12.50.
        /// </summary>
        [JsonProperty("totalPriceCents")]
        public int TotalPriceCents { get; set; }

        /// <summary>
        /// Session comes from its own key; the flat fields above are read from separate keys.
        /// </summary>
        [JsonProperty("session")]
        public Session Session { get; set; }

        /// <summary>
        /// Null when the key is absent, not an empty list.
        /// </summary>
        [JsonProperty("tickets")]
        public List<Ticket> Tickets { get; set; }

        [JsonProperty("ticketsInfo")]
        public TicketsInfo TicketsInfo { get; set; }
    }
}
