namespace Elvinia.Tickets.Data.Models
{
    /// <summary>
    /// Implicit ordinals; append new kinds to keep existing values.
    /// </summary>
    public enum WatchlistCollectionKind
    {
        Movies,
        Events,

        // The names the app reads
        Movie = Movies,
        Event = Events,
    }
}
