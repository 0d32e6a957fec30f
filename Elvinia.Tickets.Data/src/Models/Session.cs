/*
 * Models one screening read from JSON and derives two behaviours from it. ShoppingType maps the
 * status colour string to how tickets can be bought, and AreEquals decides when two sessions count
 * as the same. MovieSessions.AreEquals uses the comparer built from AreEquals to compare its
 * session lists.
 */
using System.Collections.Generic;
using BaseTools.Core.Common;
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class Session
    {
        public static IEqualityComparer<Session> EqualityComparer { get; }
            = new CustomEqualityComparer<Session>(AreEquals);

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("cinemaId")] 
        public string CinemaId { get; set; }

        [JsonProperty("cinemaName")] 
        public string CinemaName { get; set; }

        [JsonProperty("cinemaIsFavorite")] 
        public bool? IsFavoriteCinema { get; set; }

        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        [JsonProperty("isAllocatedSeating")] 
        public bool? IsAllocatedSeating { get; set; }

        [JsonProperty("showtime")]
        public System.DateTimeOffset ShowTime { get; set; }

        [JsonProperty("screenName")] 
        public string ScreenName { get; set; }

        [JsonProperty("status")] 
        public string Status { get; set; }

        [JsonProperty("scheduledFilm")]
        public ScheduledMovie ScheduledFilm { get; set; }

        [JsonProperty("technologies")] 
        public List<List<string>> Technologies { get; set; }

        [JsonProperty("restrictions")]
        public Restrictions Restrictions { get; set; }

        /// <summary>
        /// Computed from Status on every read and not serialized. Matching is exact and
        /// case-sensitive, so both "Yellow" and null give NoRestriction.
        /// </summary>
        [JsonIgnore]
        public ShoppingType ShoppingType
        {
            get
            {
                switch (Status)
                {
                    case "yellow": return Models.ShoppingType.Online;
                    case "red": return Models.ShoppingType.Desk;
                    case "grey": return Models.ShoppingType.Locked;
                    default: return Models.ShoppingType.NoRestriction;
                }
            }
        }

        /// <summary>
        /// Compares identity, status, show time, cinema name and the two session TTLs; other fields
        /// such as Technologies or ScheduledFilm are ignored. When both sides have null
        /// Restrictions they compare equal, but null on one side and a value on the other do not.
        /// </summary>
        public static bool AreEquals(Session x, Session y)
        {
            return x.Id == y.Id &&
                   x.SessionId == y.SessionId &&
                   x.Status == y.Status &&
                   x.ShowTime == y.ShowTime &&
                   x.CinemaName == y.CinemaName &&
                   x.Restrictions?.RedSessionTTL == y.Restrictions?.RedSessionTTL &&
                   x.Restrictions?.YellowSessionTTL == y.Restrictions?.YellowSessionTTL
                ;
        }
    }
}
