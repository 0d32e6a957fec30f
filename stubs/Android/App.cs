// Stand-in for the Android device/SDK surface (Android.App): activities with their lifecycle (one launched on top
// pauses and stops the one below, which resumes when the top one finishes; pauses and resumes are reported to the
// application's lifecycle callbacks) and their content view inflated from the app's layout resources, the
// application context, and an AlarmManager whose alarms really fire their PendingIntent's BroadcastReceiver on the
// main thread after the delay.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public class Activity : Context
    {
        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        // The root of the view tree set by SetContentView.
        public View ContentView { get; private set; }

        public Window Window { get; } = new Window();

        public void SetContentView(int layoutResID)
        {
            ContentView = Layouts.Inflate(this, layoutResID);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return ContentView?.FindViewById<T>(id);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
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
            Activity below;
            lock (AndroidDevice.Activities)
            {
                below = AndroidDevice.Activities.LastOrDefault();
                AndroidDevice.Activities.Add(this);
            }
            below?.Pause();
            OnCreate(null);
            OnStart();
            Resume();
            below?.OnStop();
        }

        // A new intent for the activity on top: it pauses, takes the intent and resumes.
        internal void PerformNewIntent(Intent intent)
        {
            Pause();
            OnNewIntent(intent);
            Resume();
        }

        private void Pause()
        {
            OnPause();
            ((Application)Application.Context).Report(this, false);
        }

        private void Resume()
        {
            OnResume();
            ((Application)Application.Context).Report(this, true);
        }

        // Pauses, stops and destroys the activity and takes it off the device's activity stack; the activity
        // below it comes back to the front.
        public void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            Activity below = null;
            lock (AndroidDevice.Activities)
            {
                if (AndroidDevice.Activities.LastOrDefault() == this)
                {
                    below = AndroidDevice.Activities.Count > 1 ? AndroidDevice.Activities[AndroidDevice.Activities.Count - 2] : null;
                }
                AndroidDevice.Activities.Remove(this);
            }
            Pause();
            if (below != null)
            {
                below.OnStart();
                below.Resume();
            }
            OnStop();
            OnDestroy();
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            lock (AndroidDevice.GrantedPermissions)
            {
                AndroidDevice.GrantedPermissions.UnionWith(permissions);
            }
        }
    }

    public class Application : Context
    {
        private readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public static Context Context { get; } = new Application();

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_callbacks)
            {
                _callbacks.Add(callback);
            }
        }

        internal void Report(Activity activity, bool resumed)
        {
            List<IActivityLifecycleCallbacks> callbacks;
            lock (_callbacks)
            {
                callbacks = _callbacks.ToList();
            }
            foreach (var callback in callbacks)
            {
                if (resumed)
                {
                    callback.OnActivityResumed(activity);
                }
                else
                {
                    callback.OnActivityPaused(activity);
                }
            }
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityPaused(Activity activity);

            void OnActivityResumed(Activity activity);
        }
    }

    // What the app's manifest says of an activity; the device stand-in reads its launch mode.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }

        public Content.PM.LaunchMode LaunchMode { get; set; }
    }

    // An intent filter of the manifest: the device stand-in hands an activity the intents its filters match (a
    // null data part accepts any).
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }

        public string DataHost { get; set; }

        public string DataPathPrefix { get; set; }

        internal bool Matches(Intent intent)
        {
            return Actions.Contains(intent.Action) && intent.Categories.All(c => Categories?.Contains(c) == true)
                && (DataScheme == null || DataScheme == intent.Data?.Scheme) && (DataHost == null || DataHost == intent.Data?.Host)
                && (DataPathPrefix == null || intent.Data?.Path?.StartsWith(DataPathPrefix) == true);
        }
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
                    MainThread.Post(operation.Send);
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
