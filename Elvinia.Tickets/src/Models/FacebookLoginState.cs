/*
 * Login outcomes; Failed is zero, so an unset value reads as Failed.
 */
namespace Elvinia.Tickets.Models
{
    public enum FacebookLoginState
    {
        Failed,
        Canceled,
        Success
    }
}
