/*
 * Extends the default push notification build: an "image" entry in the payload is downloaded and
 * used as the large icon, and a fixed accent color is always set.
 */
using System.Collections.Generic;
using Android.Graphics;
using AndroidX.Core.App;
using Elvinia.Tickets.Helpers;
using Plugin.PushNotification;

namespace Elvinia.Tickets.Handlers
{
    public class PushNotificationHandler : DefaultPushNotificationHandler
    {
        public override void OnBuildNotification(NotificationCompat.Builder notificationBuilder, IDictionary<string,object> parameters)
        {
            base.OnBuildNotification(notificationBuilder, parameters);

            if (parameters.TryGetValue("image", out var url))
            {
                // Blocks until the download finishes; if any step of the download fails the result
                // is null, and the default icon stays.
                var bitmap = BitmapHelper.GetBitmapFromUrl(url.ToString());
                if (bitmap != null)
                    notificationBuilder.SetLargeIcon(bitmap);
            }

            notificationBuilder.SetColor((int)Color.ParseColor("#DE1619"));
        }
    }
}
