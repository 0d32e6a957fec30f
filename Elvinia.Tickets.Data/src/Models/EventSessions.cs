/*
 * One cinema's sessions for an event, grouped by date, with optional presale and favorite flags.
 * Equality compares only the cinema id and the date groups. Each date group is checked through
 * DateSessions.EqualityComparer, which in turn checks sessions through Session.EqualityComparer.
 */
namespace Elvinia.Tickets.Data.Models
{
    #region --- Using Directives ---

    using System.Collections.Generic;

    using BaseTools.Core.Common;
    using BaseTools.Core.Utility;

    using Newtonsoft.Json;

    #endregion


    public class EventSessions
    {
        #region --- Properties ---

        [JsonProperty("sessions")]
        public List<DateSessions> Sessions { get; set; }

        /// <summary>
        /// The generic "id" and "name" keys here identify the cinema, not the event.
        /// </summary>
        [JsonProperty("id")]
        public string CinemaId { get; set; }

        [JsonProperty("name")]
        public string CinemaName { get; set; }

        /// <summary>
        /// Nullable flags: null means the payload omitted them.
        /// </summary>
        [JsonProperty("preselling")]
        public bool? IsPresellingSoon { get; set; }

        [JsonProperty("favorite")]
        public bool? IsFavoriteCinema { get; set; }

        #endregion

        #region --- Methods ---

        /// <summary>
        /// CinemaName and both flags are ignored, so two instances differing only in those compare
        /// equal. The id check is an ordinal string comparison. A null argument or a null Sessions
        /// list on x throws.
        /// </summary>
        public static bool AreEquals(EventSessions x, EventSessions y)
        {
            if (x.CinemaId != y.CinemaId)
                return false;

            return x.Sessions.IsSequenceEqualTo(y.Sessions, DateSessions.EqualityComparer);
        }

        #endregion

        #region --- Equality Comparer ---

        public static IEqualityComparer<EventSessions> EqualityComparer { get; } = new CustomEqualityComparer<EventSessions>(AreEquals);

        #endregion
    }
}
