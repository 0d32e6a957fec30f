/*
 * Event details read from JSON: identity, texts, images, an optional date range, watchlist state
 * and movies on presale.
 */
namespace Elvinia.Tickets.Data.Models
{
    #region --- Using Directives ---

    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    #endregion


    public class Event
    {
        #region --- Properties ---

        /// <summary>
        /// The JSON key "id" maps to EventId.
        /// </summary>
        [JsonProperty("id")]
        public string EventId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("picture")]
        public string Picture { get; set; }

        [JsonProperty("poster")]
        public string Poster { get; set; }

        [JsonProperty("shortDescription")]
        public string ShortDescription { get; set; }

        [JsonProperty("longDescription")]
        public string LongDescription { get; set; }

        /// <summary>
        /// Nullable, so a missing or null startDate or endDate stays null instead of becoming the
        /// default DateTimeOffset.
        /// </summary>
        [JsonProperty("startDate")]
        public DateTimeOffset? StartDate { get; set; }

        [JsonProperty("endDate")]
        public DateTimeOffset? EndDate { get; set; }

        /// <summary>
        /// Null when the payload does not say, which is distinct from false.
        /// </summary>
        [JsonProperty("isInWatchlist")]
        public bool? IsInWatchlist { get; set; }

        [JsonProperty("gallery")]
        public List<string> Gallery { get; set; }

        /// <summary>
        /// Initialized empty, so an event without presale movies yields an empty list rather than
        /// null.
        /// </summary>
        [JsonProperty("presellingMovies")]
        public List<MovieDetails> PresellingMovies { get; set; } = new List<MovieDetails>();

        #endregion
    }
}
