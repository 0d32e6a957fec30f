/*
 * Plain JSON models, mapped with Newtonsoft attributes, for a cinema's details, its seat area
 * categories and a cinema paired with its movies. Each property is filled from the JSON key named
 * in its attribute. Collections without an initializer stay null when their key is absent.
 */
namespace Elvinia.Tickets.Data.Models
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class Cinema
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("address1")]
        public string Address1 { get; set; }

        [JsonProperty("address2")]
        public string Address2 { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("arrivalInfo")]
        public string ArrivalInfo { get; set; }

        [JsonProperty("parkingInfo")]
        public string ParkingInfo { get; set; }

        [JsonProperty("publicTransport")]
        public string PublicTransport { get; set; }

        /// <summary>
        /// The JSON key is "geo", not "geoLocation", so the attribute name must stay as is for
        /// coordinates to bind.
        /// </summary>
        [JsonProperty("geo")]
        public GeoLocation GeoLocation { get; set; }

        [JsonProperty("workingHours")]
        public string WorkingHours { get; set; }

        [JsonProperty("hint")]
        public string Hint { get; set; }

        [JsonProperty("isDriveInCinema")]
        public bool IsDriveInCinema { get; set; }

        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("gallery")]
        public List<string> Gallery { get; set; }

        /// <summary>
        /// Filled from the "social" key. No initializer, so this is null when the key is absent.
        /// </summary>
        [JsonProperty("social")]
        public List<SocialLink> SocialLinks { get; set; }

        /// <summary>
        /// Starts as an empty list, so a payload without "technologies" leaves an empty list rather
        /// than null.
        /// </summary>
        [JsonProperty("technologies")]
        public List<Technology> Technologies { get; set; } = new List<Technology>();
    }

    public class AreaCategory
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("categoryColor")]
        public string CategoryColor { get; set; }

        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// Wrapper matching a payload whose only top-level key is "areaCategories".
    /// </summary>
    public class CinemaAreaCategory
    {
        [JsonProperty("areaCategories")]
        public List<AreaCategory> AreaCategories { get; set; }
    }

    public class CinemaMovies
    {
        /// <summary>
        /// Typed as FavoriteCinema rather than Cinema, so only FavoriteCinema's mapped keys bind
        /// from the "cinema" object.
        /// </summary>
        [JsonProperty("cinema")]
        public FavoriteCinema Cinema { get; set; }

        [JsonProperty("movies")]
        public List<Movie> Movies { get; set; }
    }
}
