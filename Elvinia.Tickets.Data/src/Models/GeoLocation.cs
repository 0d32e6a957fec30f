/*
 * Geographic coordinates in degrees from JSON; absent values stay at 0.
 */
namespace Elvinia.Tickets.Data.Models
{
    #region --- Using Directives ---
    using Newtonsoft.Json;
    #endregion


    public class GeoLocation
    {
        #region --- Properties ---

        [JsonProperty("latitude")]
        public double Latitude { get; set; }


        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        #endregion
    }
}
