/*
 * Four notification kinds; General is zero, so it is the default.
 */
namespace Elvinia.Tickets.Data.Models
{
    public enum NotificationKind
    {
        General,
        Movie,
        Event,
        Cinema
    }
}
