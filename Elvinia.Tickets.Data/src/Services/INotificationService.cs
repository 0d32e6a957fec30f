/*
 * Declares notification handling: fetching under a CacheFetchingMode, marking as read, deleting,
 * handling one incoming notification and clearing everything. Listeners are told of changes
 * through NotificationsChanged.
 */
using Elvinia.Tickets.Data.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Services.Primitives;

namespace Elvinia.Tickets.Data.Services
{
    public interface INotificationService
    {
        event EventHandler NotificationsChanged;

        /// <summary>
        /// The range defaults to null and the priority to UserInitiated.
        /// </summary>
        Task<NotificationsResponse> FetchNotifications(CacheFetchingMode fetchingMode, DataRange range = null, RequestPriority priority = RequestPriority.UserInitiated);

        Task MarkAsRead(IEnumerable<int> ids);

        /// <summary>
        /// Takes whole Notification objects, although MarkAsRead takes int ids.
        /// </summary>
        Task Delete(IEnumerable<Notification> ids);

        Task HandleNotificationReceived(Notification notification);

        Task Clear();
    }
}
