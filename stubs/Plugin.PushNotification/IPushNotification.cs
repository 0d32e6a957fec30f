// Stand-in for the unserved package Plugin.PushNotification: the push registration and events the app uses.
using System;
using System.Collections.Generic;

namespace Plugin.PushNotification
{
    public interface IPushNotification
    {
        string Token { get; }

        event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<PushNotificationErrorEventArgs> OnNotificationError;
        event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened;

        void RegisterForPushNotifications();

        void UnregisterForPushNotifications();
    }

    public enum PushNotificationErrorType
    {
        PermissionDenied,
        RegistrationFailed
    }

    public class PushNotificationTokenEventArgs : EventArgs
    {
        public PushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class PushNotificationErrorEventArgs : EventArgs
    {
        public PushNotificationErrorEventArgs(PushNotificationErrorType type, string message)
        {
            Type = type;
            Message = message;
        }

        public PushNotificationErrorType Type { get; }
        public string Message { get; }
    }

    public class PushNotificationDataEventArgs : EventArgs
    {
        public PushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    /// <summary>
    /// Carries only the data; the plugin's event args also give the tapped action's Identifier and
    /// category Type.
    /// </summary>
    public class PushNotificationResponseEventArgs : EventArgs
    {
        public PushNotificationResponseEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }
}
