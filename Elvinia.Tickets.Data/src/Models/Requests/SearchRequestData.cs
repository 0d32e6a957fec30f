/*
 * JSON search body: a title plus technology and version lists, which start empty rather than null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models.Requests
{
    public class SearchRequestData
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("technology")]
        public List<string> Technologies { get; set; } = new List<string>();

        [JsonProperty("version")]
        public List<string> Versions { get; set; } = new List<string>();
    }
}
