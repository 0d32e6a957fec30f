/*
 * The user's watchlist as read from JSON, split into movie and event items. Both collections start
 * empty.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Elvinia.Tickets.Data.Models
{
    public class Watchlist
    {
        [JsonProperty("movies")]
        public ObservableCollection<MovieWatchlistItem> Movies { get; set; } = new ObservableCollection<MovieWatchlistItem>();

        [JsonProperty("events")]
        public ObservableCollection<EventWatchlistItem> Events { get; set; } = new ObservableCollection<EventWatchlistItem>();
    }
}
