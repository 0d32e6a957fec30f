using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels
{
    /// <summary>
    /// One notification in full; the init data is the Notification.
    /// </summary>
    public class NotificationDetailsViewModel : ViewModelBase
    {
        private Notification _notification;

        public Notification Notification
        {
            get => _notification;
            private set => SetProperty(ref _notification, value);
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            Notification = (Notification)initData;
            PageName = Notification.Title;
        }
    }
}
