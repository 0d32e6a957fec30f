// Stand-in for the unserved package Plugin.PushNotification: there is no push service here, so
// registering gives the device a new token of its own, and the host playing the push service (the
// example's phone) or a test delivers notifications and token changes through the public
// methods below. A received notification shows in the device's shade; tapping it opens it.
using System;
using System.Collections.Generic;
using Android.StandIn;

namespace Plugin.PushNotification
{
    public static class CrossPushNotification
    {
        public static PushNotificationManager Current { get; } = new PushNotificationManager();
    }

    public class PushNotificationManager : IPushNotification
    {
        public string Token { get; private set; }

        public bool IsRegistered { get; private set; }

        /// <summary>
        /// Builds the device notification of each received push; the app sets it at start.
        /// </summary>
        public DefaultPushNotificationHandler NotificationHandler { get; set; }

        public event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<PushNotificationErrorEventArgs> OnNotificationError;
        public event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened;

        public void RegisterForPushNotifications()
        {
            IsRegistered = true;
            if (string.IsNullOrEmpty(Token))
                RefreshToken(Guid.NewGuid().ToString("N"));
        }

        public void UnregisterForPushNotifications()
        {
            IsRegistered = false;
            Token = null;
        }

        public void RefreshToken(string token)
        {
            Token = token;
            OnTokenRefresh?.Invoke(this, new PushNotificationTokenEventArgs(token));
        }

        /// <summary>
        /// A notification arriving while the app runs; ignored while unregistered.
        /// </summary>
        public void ReceiveNotification(IDictionary<string, object> data)
        {
            if (!IsRegistered)
                return;

            if (NotificationHandler != null)
            {
                var builder = new AndroidX.Core.App.NotificationCompat.Builder(Android.App.Application.Context, "default");
                NotificationHandler.OnBuildNotification(builder, data);
            }
            lock (AndroidDevice.Notifications)
                AndroidDevice.Notifications.Add((data.TryGetValue("title", out var title) ? title?.ToString() : null,
                    data.TryGetValue("body", out var body) ? body?.ToString() : null, () => OpenNotification(data)));
            OnNotificationReceived?.Invoke(this, new PushNotificationDataEventArgs(data));
        }

        /// <summary>
        /// The user tapping a notification.
        /// </summary>
        public void OpenNotification(IDictionary<string, object> data)
        {
            OnNotificationOpened?.Invoke(this, new PushNotificationResponseEventArgs(data));
        }
    }
}
