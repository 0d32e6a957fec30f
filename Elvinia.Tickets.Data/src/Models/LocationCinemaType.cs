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
        AllLocations,

        // The app's name for the default choice of an anonymous user
        NearestCity = AllLocations,
    }
}
