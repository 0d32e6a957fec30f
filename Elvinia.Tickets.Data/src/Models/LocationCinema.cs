/*
 * Holds a location-or-cinema choice read from JSON, with static predicates that classify it by
 * Type. Each predicate returns false for null, because the null-conditional gives a null Type that
 * matches no enum value.
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class LocationCinema
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public LocationCinemaType Type { get; set; }

        /// <summary>
        /// True for both the all-locations entry and a single location; IsLocation narrows this to
        /// a single location.
        /// </summary>
        public static bool IsForLocations(LocationCinema locationCinema)
        {
            return locationCinema?.Type == LocationCinemaType.AllLocations || locationCinema?.Type == LocationCinemaType.Location;
        }

        public static bool IsLocation(LocationCinema locationCinema)
        {
            return locationCinema?.Type == LocationCinemaType.Location;
        }

        public static bool IsForCinemas(LocationCinema locationCinema)
        {
            return locationCinema?.Type == LocationCinemaType.AllCinemas || locationCinema?.Type == LocationCinemaType.Cinema;
        }

        public static bool IsCinema(LocationCinema locationCinema)
        {
            return locationCinema?.Type == LocationCinemaType.Cinema;
        }

        /// <summary>
        /// Only the all-locations entry counts as the default.
        /// </summary>
        public static bool IsDefault(LocationCinema locationCinema)
        {
            return locationCinema?.Type == LocationCinemaType.AllLocations;
        }
    }
}
