namespace Elvinia.Tickets.Data.Models
{
    public enum LocationCinemaType
    {
        /// <summary>
        /// Undefined is the default for a location that has not been set.
        /// </summary>
        Undefined,
        Location,
        Cinema,
        AllCinemas,
        AllLocations
    }
}
