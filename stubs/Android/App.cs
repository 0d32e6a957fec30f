// Stand-in for the Android device/SDK surface (Android.App): activities with their lifecycle, the application
// context, and an AlarmManager whose alarms really fire their PendingIntent's BroadcastReceiver after the delay.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Android.App
{
    public class Activity : Context
    {
        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        internal void PerformLaunch()
        {
            OnCreate(null);
            OnStart();
            OnResume();
        }

        // Pauses, stops and destroys the activity and takes it off the device's activity stack.
        public void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            OnPause();
            OnStop();
            OnDestroy();
            lock (AndroidDevice.Activities)
            {
                AndroidDevice.Activities.Remove(this);
            }
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            lock (AndroidDevice.RequestedPermissions)
            {
                AndroidDevice.RequestedPermissions.AddRange(permissions);
            }
        }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public enum AlarmType
    {
        ElapsedRealtimeWakeup = 2
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 0x2000000,
        UpdateCurrent = 0x8000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly int _requestCode;
        private readonly Intent _intent;

        private PendingIntent(int requestCode, Intent intent)
        {
            _requestCode = requestCode;
            _intent = intent;
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(requestCode, intent);
        }

        public void Send()
        {
            var receiver = (BroadcastReceiver)Activator.CreateInstance(_intent.ComponentType);
            receiver.OnReceive(Application.Context, _intent);
        }

        // Two PendingIntents are the same when request code and intent filter match, so a rebuilt one cancels the alarm.
        public override bool Equals(object obj)
        {
            return obj is PendingIntent other && other._requestCode == _requestCode && other._intent.FilterEquals(_intent);
        }

        public override int GetHashCode()
        {
            return _requestCode;
        }
    }

    public class AlarmManager : Java.Lang.Object
    {
        private readonly Dictionary<PendingIntent, Timer> _alarms = new Dictionary<PendingIntent, Timer>();

        internal AlarmManager()
        {
        }

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            var delay = Math.Max(0, triggerAtMillis - SystemClock.ElapsedRealtime());
            lock (_alarms)
            {
                Cancel(operation);
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    lock (_alarms)
                    {
                        if (!_alarms.TryGetValue(operation, out var current) || current != timer)
                        {
                            return;
                        }
                        _alarms.Remove(operation);
                    }
                    timer.Dispose();
                    operation.Send();
                });
                _alarms[operation] = timer;
                timer.Change(delay, Timeout.Infinite);
            }
        }

        public void Cancel(PendingIntent operation)
        {
            lock (_alarms)
            {
                if (_alarms.Remove(operation, out var timer))
                {
                    timer.Dispose();
                }
            }
        }
    }
}
