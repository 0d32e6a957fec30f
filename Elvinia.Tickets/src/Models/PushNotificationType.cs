/*
 * Push notification kinds; General is zero, so it is the default.
 */
namespace Elvinia.Tickets.Models
{
    public enum PushNotificationType
    {
        General,
        MovieDetails,
        CinemaDetails,
        EventDetails
    }
}
