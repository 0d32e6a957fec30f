/*
 * Ways to present an error: full screen, alert or toast.
 */
namespace Elvinia.Tickets.ViewModels.Common
{
    public enum ErrorViewType
    {
        Fullscreen,
        Alert,
        Toast
    }
}
