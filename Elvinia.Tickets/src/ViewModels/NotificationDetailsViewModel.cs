using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels
{
    /// <summary>
    /// One notification in full.
    /// </summary>
    public class NotificationDetailsViewModel : ViewModelBase
    {
    }
}
