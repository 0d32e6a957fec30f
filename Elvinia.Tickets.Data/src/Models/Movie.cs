/*
 * Defines the movie models read from JSON as a widening chain: Movie carries the listing fields,
 * MovieDetails adds the detail fields, and MovieSessions adds a session list. MovieSessions also
 * exposes an equality comparer. It checks identity and poster first and compares the sessions with
 * Session.EqualityComparer only after that. Several JSON keys map to differently named properties,
 * for example titleCalculated to Title.
 */
using System.Collections.Generic;
using BaseTools.Core.Common;
using BaseTools.Core.Utility;
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class Movie
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("titleCalculated")]
        public string Title { get; set; }

        [JsonProperty("corporateFilmId")]
        public string CorporateFilmId { get; set; }

        [JsonProperty("posterImage")]
        public string PosterImage { get; set; }

        /// <summary>
        /// Nullable, so a response without this key leaves it null rather than false.
        /// </summary>
        [JsonProperty("isInWatchlist")]
        public bool? IsInWatchlist { get; set; }
    }

    /// <summary>
    /// Wraps a Movie under the "master" key.
    /// </summary>
    [System.Obsolete]
    public class MovieCorporate
    {
        [JsonProperty("master")]
        public Movie Master { get; set; }
    }

    public class MovieDetails : Movie
    {
        [JsonProperty("titleOriginalCalculated")]
        public string TitleOriginal { get; set; }

        [JsonProperty("rating")]
        public string Rating { get; set; }

        [JsonProperty("ratingDescription")]
        public string RatingDescription { get; set; }
        
        [JsonProperty("descriptionCalculated")]
        public string Description { get; set; }

        [JsonProperty("descriptionShortCalculated")]
        public string ShortDescription { get; set; }

        [JsonProperty("runTime")]
        public int RunTime { get; set; }

        [JsonProperty("actors")]
        public List<string> Actors { get; set; }

        /// <summary>
        /// Both rating figures are nullable, so a missing score stays distinct from zero.
        /// </summary>
        [JsonProperty("avgRating")]
        public double? RatingAverageScore { get; set; }

        [JsonProperty("nrOfRating")]
        public int? RatingCount { get; set; }

        [JsonProperty("gallery")]
        public List<string> Gallery { get; set; }

        [JsonProperty("trailers")]
        public List<MovieTrailer> Trailers { get; set; }

        [JsonProperty("genres")]
        public List<string> Genres { get; set; }

        [JsonProperty("startDate")]
        public System.DateTimeOffset StartDate { get; set; }

        /// <summary>
        /// The nested lists mirror a JSON array of arrays of strings.
        /// </summary>
        [JsonProperty("technologies")]
        public List<List<string>> Technologies { get; set; }

        [JsonProperty("ratingGetmesh")]
        public string RatingGetmesh { get; set; }

        /// <summary>
        /// Read from the "preselling" key; when the key is absent it stays false.
        /// </summary>
        [JsonProperty("preselling")]
        public bool IsPresellingSoon { get; set; }
    }

    public class MovieSessions : MovieDetails
    {
        /// <summary>
        /// Built once from AreEquals, so every lookup or sequence check that uses it follows the
        /// same rules.
        /// </summary>
        public static IEqualityComparer<MovieSessions> EqualityComparer { get; }
            = new CustomEqualityComparer<MovieSessions>(AreEquals);

        /// <summary>
        /// The string checks on Id, Title and PosterImage run first and short-circuit, and the
        /// session lists are compared only when all three match. Fields such as Description play no
        /// part, so two objects that differ only there compare equal.
        /// </summary>
        public static bool AreEquals(MovieSessions x, MovieSessions y)
        {
            if (!(x.Id == y.Id && x.Title == y.Title &&
                  x.PosterImage == y.PosterImage))
            {
                return false;
            }
            return x.Sessions.IsSequenceEqualTo(y.Sessions, Session.EqualityComparer);
        }

        [JsonProperty("sessions")]
        public List<Session> Sessions { get; set; }
    }

    public class MovieTrailer
    {
        [JsonProperty("trailerKey")]
        public string TrailerKey { get; set; }

        [JsonProperty("videoUrl")]
        public string VideoUrl { get; set; }

        [JsonProperty("keyframeUrl")]
        public string KeyframeUrl { get; set; }
    }
}
