/*
 * Maps a loyalty reward from JSON; the display name comes from the "nameAlt" key, not from "name".
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class LoyaltyReward
    {
        [JsonProperty("nameAlt")]
        public string Name { get; set; }

        [JsonProperty("pointsCost")]
        public int PointsCost { get; set; }

        [JsonProperty("image")]
        public string Image { get; set; }
    }
}
