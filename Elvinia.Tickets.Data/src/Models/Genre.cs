/*
 * Genre with an id and a display name, read from JSON.
 */
namespace Elvinia.Tickets.Data.Models
{
    #region --- Using Directives ---
    using Newtonsoft.Json;
    #endregion


    public class Genre
    {
        #region --- Properties ---

        [JsonProperty("id")]
        public string Id { get; set; }


        [JsonProperty("name")]
        public string Name { get; set; }

        #endregion
    }
}
