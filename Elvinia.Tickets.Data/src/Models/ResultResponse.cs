/*
 * Maps a response whose body carries only a boolean "result" field.
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class ResultResponse
    {
        [JsonProperty("result")]
        public bool Result { get; set; }
    }
}
