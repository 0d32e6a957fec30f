// Stand-in for the unserved package Plugin.PushNotification: the handler that builds the device
// notification of a received push; the app's handler adds to what it builds.
using System.Collections.Generic;
using AndroidX.Core.App;

namespace Plugin.PushNotification
{
    public class DefaultPushNotificationHandler
    {
        public virtual void OnBuildNotification(NotificationCompat.Builder notificationBuilder, IDictionary<string, object> parameters)
        {
        }
    }
}
