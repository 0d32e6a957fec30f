/*
 * Watchlist entries. The base item holds the watchlist id plus ItemId, PosterImage and Title, all
 * marked JsonIgnore. The two subclasses map these onto their nested Entity, read from "entity": an
 * event, or movie details. WatchlistItemForDeletion carries only the watchlist id. The getters
 * return null, or an empty id for movies, when Entity is missing.
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class WatchlistItemForDeletion
    {
        [JsonProperty("watchlistId")]
        public string Id { get; set; }
    }
    
    public class WatchlistItem
    {
        [JsonProperty("watchlistId")]
        public string Id { get; set; }

        [JsonIgnore]
        public virtual string ItemId { get; set; }

        [JsonIgnore]
        public virtual string PosterImage { get; set; }

        [JsonIgnore]
        public virtual string Title { get; set; }
    }

    public class EventWatchlistItem : WatchlistItem
    {
        [JsonProperty("eventId")]
        public string EventId { get; set; }
        
        [JsonIgnore]
        public override string ItemId
        {
            // For an event, ItemId is its own EventId, so it works without an Entity.
            get => EventId;
            set => EventId = value;
        }

        [JsonIgnore]
        public override string PosterImage
        {
            get => Entity?.Poster;
            // Setting requires a non-null Entity first; with none, the assignment throws
            // NullReferenceException.
            set => Entity.Poster = value;
        }

        [JsonIgnore]
        public override string Title
        {
            get => Entity?.Title;
            set => Entity.Title = value;
        }

        [JsonProperty("entity")]
        public Event Entity { get; set; }
    }
    
    public class MovieWatchlistItem : WatchlistItem
    {
        [JsonProperty("mainId")]
        public string MovieCorporateId { get; set; }

        [JsonIgnore]
        public override string ItemId
        {
            // For a movie, ItemId comes from the entity's Id and is an empty string without an
            // entity. MovieCorporateId plays no part.
            get => Entity?.Id ?? string.Empty;
            // As with the other overrides, setting needs Entity to be non-null first.
            set => Entity.Id = value;
        }

        [JsonIgnore]
        public override string PosterImage
        {
            get => Entity?.PosterImage;
            set => Entity.PosterImage = value;
        }

        [JsonIgnore]
        public override string Title
        {
            get => Entity?.Title;
            set => Entity.Title = value;
        }

        [JsonProperty("entity")]
        public MovieDetails Entity { get; set; }
    }
}
