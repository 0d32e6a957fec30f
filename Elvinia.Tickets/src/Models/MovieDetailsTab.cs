/*
 * The two movie details tabs; ShowTimes is zero, so it is the default.
 */
namespace Elvinia.Tickets.Models
{
    public enum MovieDetailsTab
    {
        ShowTimes,
        MovieDetails,
    }
}
