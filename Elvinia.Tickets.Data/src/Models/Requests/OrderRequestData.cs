/*
 * JSON body naming an order's cinema as "cinemaId".
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models.Requests
{
    public class OrderRequestData
    {
        [JsonProperty("cinemaId")]
        public string CinemaId { get; set; }
    }
}
