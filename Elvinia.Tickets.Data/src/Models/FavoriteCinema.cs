using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    /// <summary>
    /// A cinema with the user's favourite flag, which is sent back when favourites are saved.
    /// </summary>
    public class FavoriteCinema : Cinema
    {
        [JsonProperty("isFavorite")]
        public bool IsFavorite { get; set; }
    }
}
