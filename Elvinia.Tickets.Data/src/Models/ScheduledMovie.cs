/*
 * Maps a movie as scheduled at one cinema: its cinema id, title, age rating and corporate id, plus
 * the full film details nested under "film".
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class ScheduledMovie
    {
        [JsonProperty("cinemaId")] 
        public string CinemaId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("ageRating")]
        public string AgeRating { get; set; }

        [JsonProperty("ageRatingDescription")]
        public string AgeRatingDescription { get; set; }

        [JsonProperty("corporateId")]
        public string CorporateId { get; set; }

        [JsonProperty("film")]
        public MovieDetails Film { get; set; }
    }
}
