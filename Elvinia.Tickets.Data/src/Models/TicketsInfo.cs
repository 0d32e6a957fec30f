/*
 * Holds the row and columns of an order's tickets as strings from the server.
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class TicketsInfo
    {
        [JsonProperty("row")]
        public string Row { get; set; }

        [JsonProperty("columns")]
        public string Columns { get; set; }
    }
}
