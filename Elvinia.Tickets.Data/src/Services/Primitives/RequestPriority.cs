/*
 * Gives the two priorities the explicit values 20 and 100; UserInitiated is the larger one and the
 * default in INotificationService.
 */
namespace Elvinia.Tickets.Data.Services.Primitives
{
    public enum RequestPriority
    {
        Background = 20,
        UserInitiated = 100
    }
}
