using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    /// <summary>
    /// A genre with the user's favourite flag; the whole list is sent back when saved.
    /// </summary>
    public class FavoriteGenre : Genre
    {
        [JsonProperty("isFavorite")]
        public bool IsFavorite { get; set; }
    }
}
