/*
 * Response shape for a locality lookup: a success flag and the list of items. The JSON keys are
 * capitalized and must match exactly as written.
 */
namespace Elvinia.Tickets.Data.Models
{
    #region --- Using Directives ---

    using System.Collections.Generic;
    using Newtonsoft.Json;
    
    #endregion


    public class Locality
    {
        #region --- Properties ---

        [JsonProperty("Success")]
        public bool Success { get; set; }

        [JsonProperty("List")]
        public List<LocalityItem> List { get; set; }

        #endregion
    }


    public class LocalityItem
    {
        /// <summary>
        /// The keys "Nume" and "Cod" map to identically named properties.
        /// </summary>
        [JsonProperty("Nume")]
        public string Nume { get; set; }

        [JsonProperty("Cod")]
        public string Cod { get; set; }
    }
}
