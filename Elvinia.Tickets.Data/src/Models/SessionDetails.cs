/*
 * Bundles what a session detail response carries: the scheduled film, the session, its
 * restrictions, the user's bonus balance and whether child tickets exist.
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class SessionDetails
    {
        [JsonProperty("scheduledFilm")]
        public ScheduledMovie ScheduledFilm { get; set; }

        [JsonProperty("session")]
        public Session Session { get; set; }

        [JsonProperty("restrictions")]
        public Restrictions Restrictions { get; set; }

        [JsonProperty("userBalance")]
        public BonusBalance UserBalance { get; set; }

        [JsonProperty("hasChildTickets")] 
        public bool HasChildTickets { get; set; }
    }
}
