/*
 * Maps a technology entry that carries only its title.
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class Technology
    {
        [JsonProperty("title")]
        public string Title { get; set; }
    }
}
