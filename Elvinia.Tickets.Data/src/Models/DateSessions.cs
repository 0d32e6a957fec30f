/*
 * Groups the sessions of one date and defines value equality over date plus session list. Two
 * instances are equal when their dates match and their session lists compare equal element by
 * element through Session.EqualityComparer.
 */
namespace Elvinia.Tickets.Data.Models
{
    #region --- Using Directives ---

    using System;
    using System.Collections.Generic;

    using BaseTools.Core.Common;
    using BaseTools.Core.Utility;

    using Newtonsoft.Json;

    #endregion


    public class DateSessions
    {
        #region --- Properties ---

        [JsonProperty("date")]
        public DateTimeOffset Date { get; set; }

        [JsonProperty("sessions")]
        public List<Session> Sessions { get; set; }

        #endregion

        #region --- Methods ---

        /// <summary>
        /// DateTimeOffset inequality compares UTC instants, so 10:00+02:00 and 08:00+00:00 count as
        /// the same date. A null argument or a null Sessions list on x throws.
        /// </summary>
        public static bool AreEquals(DateSessions x, DateSessions y)
        {
            if (x.Date != y.Date)
                return false;

            return x.Sessions.IsSequenceEqualTo(y.Sessions, Session.EqualityComparer);
        }

        #endregion

        #region --- Equality Comparer ---

        /// <summary>
        /// Wraps AreEquals so comparisons can be passed where an IEqualityComparer is expected, as
        /// EventSessions does.
        /// </summary>
        public static IEqualityComparer<DateSessions> EqualityComparer { get; } = new CustomEqualityComparer<DateSessions>(AreEquals);

        #endregion
    }
}
