/*
 * Carries the uuid returned for a push notification subscription.
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class PushNotificationSubscription
    {
        [JsonProperty("uuid")]
        public string Uuid { get; set; }
    }
}
