/*
 * Extends the notification collection response with the total unread count read from
 * "unreadCount".
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class NotificationsResponse : CollectionResponse<Notification>
    {
        [JsonProperty("unreadCount")]
        public int TotalUnreadCount { get; set; }
    }
}
