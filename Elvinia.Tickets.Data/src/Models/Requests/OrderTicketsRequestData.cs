/*
 * JSON body for ordering tickets: bonus card flag, seat and child seat counts, and the chosen
 * positions. Seats has no default, so it stays null until set.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models.Requests
{
    public class OrderTicketsRequestData
    {
        [JsonProperty("isBonusCard")]
        public bool IsBonusCard { get; set; }

        [JsonProperty("numberOfSeats")]
        public int NumberOfSeats { get; set; }

        [JsonProperty("numberOfChildSeats")]
        public int NumberOfChildSeats { get; set; }

        [JsonProperty("seats")]
        public List<SeatPosition> Seats { get; set; }
    }
}
