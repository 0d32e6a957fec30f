using System;
using System.Collections.Concurrent;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Plugin.CurrentActivity;
using AdvancedTimerPlugin.Abstractions;

namespace AdvancedTimerPlugin
{
    /// <summary>
    /// Android implementation of IAdvancedTimerManager
    /// </summary>
    public class AdvancedTimerManagerPlatform : IAdvancedTimerManager
    {
        /// <summary>
        /// The same int is the dictionary key, the intent extra and the PendingIntent request code,
        /// so one value links an alarm back to its timer.
        /// </summary>
        internal const string TimerRequestCodeKey = "TimerRequestCode";
        private static readonly ConcurrentDictionary<int, AdvancedTimer> TimersCollection = new ConcurrentDictionary<int, AdvancedTimer>();
        private static readonly ConcurrentQueue<AdvancedTimer> PendingTimers = new ConcurrentQueue<AdvancedTimer>();

        private static Context? _context;
        private static bool _isInBackground;

        private static AlarmManager? AlarmManager => _context?.GetSystemService(Context.AlarmService)?.JavaCast<AlarmManager>();

        /// <summary>
        /// Initializes the timer manager and starts tracking the activity state.
        /// </summary>
        /// <param name="context">The context used to schedule the alarms.</param>
        public static void Init(Context context)
        {
            _context = context;

            CrossCurrentActivity.Current.ActivityStateChanged += OnActivityStateChanged;
        }

        /// <summary>
        /// Creates an AdvancedTimer and starts it immediately.
        /// </summary>
        /// <param name="interval">The tick interval to be set. Cannot be negative.</param>
        /// <param name="callback">The callback to be invoked.</param>
        /// <param name="isForegroundOnly">Whether the callback may only run while the app is in the foreground.</param>
        /// <returns>An AdvancedTimer.</returns>
        public AdvancedTimer StartNew(TimeSpan interval, Action callback, bool isForegroundOnly)
        {
            // Uptime milliseconds cast to int serve as the timer id; a timer started in the same
            // millisecond as a running one takes the next free id, so each keeps its own alarm.
            var now = (int)SystemClock.UptimeMillis();
            while (TimersCollection.ContainsKey(now)) now++;
            var alarmIntent = new Intent(_context, typeof(AlarmReceiver));

            alarmIntent.PutExtra(
                TimerRequestCodeKey,
                now);

            // From Android 12 (API 31) a PendingIntent must state its mutability, so Mutable is
            // added there.
            var flags = Build.VERSION.SdkInt >= BuildVersionCodes.S
                ? PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable
                : PendingIntentFlags.UpdateCurrent;

            var alarmPendingIntent = PendingIntent.GetBroadcast(
                _context,
                now,
                alarmIntent,
                flags);

            // ElapsedRealtime keeps counting during deep sleep, matching ElapsedRealtimeWakeup so
            // the alarm wakes the device. Example: now at 50000 ms with a 2 s interval gives a
            // trigger at 52000.
            var triggerAtMillis = SystemClock.ElapsedRealtime() + (long)interval.TotalMilliseconds;
            AlarmManager?.Set(
                    AlarmType.ElapsedRealtimeWakeup,
                    triggerAtMillis,
                    alarmPendingIntent);

            var timer = new AdvancedTimer(now, callback, isForegroundOnly);

            TimersCollection.TryAdd(now, timer);

            return timer;
        }

        /// <summary>
        /// Cancel an AdvancedTimer and remove it from the collection.
        /// </summary>
        /// <param name="timer">The timer to be canceled.</param>
        public void Cancel(AdvancedTimer timer)
        {
            CancelTimer(timer);

            TimersCollection.TryRemove(timer.TimerId, out _);
        }

        /// <summary>
        /// Cancel all AdvancedTimer in the collection and any timers that are pending in the foreground only queue.
        /// </summary>
        public void CancelAll()
        {
            foreach (var timer in TimersCollection.Values)
            {
                CancelTimer(timer);
            }

            TimersCollection.Clear();

            foreach (var timer in PendingTimers)
            {
                CancelTimer(timer);
            }

            PendingTimers.Clear();
        }

        internal static void HandleAlarm(int timerRequestCode)
        {
            // Removing before firing makes each alarm run at most once; an alarm for a cancelled
            // or unknown id is ignored.
            if (!TimersCollection.TryRemove(timerRequestCode, out var timer))
            {
                return;
            }
            // If the app is in background and the timer is marked as foreground only,
            // push the timer into queue and return.
            if (_isInBackground && timer.IsForegroundOnly)
            {
                // The timer is already out of the dictionary here, so only CancelAll's queue pass
                // can still cancel it.
                PendingTimers.Enqueue(timer);
                return;
            }
            // Normal path, execute the timer.
            timer.Fire();
        }

        private static void OnActivityStateChanged(object? sender, ActivityEventArgs e)
        {
            // Only lifecycle events of the activity passed to Init change the background flag;
            // events from other activities are ignored.
            if (_context == null || e.Activity != _context)
            {
                return;
            }

            switch (e.Event)
            {
                case ActivityEvent.Resumed:
                    // The flag is cleared before draining so a queued timer's callback is not
                    // treated as still in the background.
                    _isInBackground = false;
                    FirePendingTimers();
                    break;
                case ActivityEvent.Paused:
                    _isInBackground = true;
                    break;
            }
        }

        private static void FirePendingTimers()
        {
            if (PendingTimers.IsEmpty)
            {
                return;
            }

            while (PendingTimers.TryDequeue(out var timer))
            {
                // Timers cancelled while queued have IsStarted false and are dropped without
                // firing.
                if (timer != null && timer.IsStarted)
                {
                    timer.Fire();
                }
            }
        }

        private void CancelTimer(AdvancedTimer timer)
        {
            if (!timer.IsStarted)
            {
                return;
            }

            // The intent and request code must match those used in StartNew so GetBroadcast
            // returns a PendingIntent equal to the scheduled one, which Cancel needs.
            var alarmIntent = new Intent(_context, typeof(AlarmReceiver));
            var flags = Build.VERSION.SdkInt >= BuildVersionCodes.S
                ? PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable
                : PendingIntentFlags.UpdateCurrent;

            var alarmPendingIntent = PendingIntent.GetBroadcast(
                _context,
                timer.TimerId,
                alarmIntent,
                flags);

            AlarmManager?.Cancel(alarmPendingIntent);

            // Marking the timer stopped makes a repeated cancel a no-op and stops a queued timer
            // from firing later.
            timer.IsStarted = false;
        }
    }

    /// <summary>
    /// This BroadcastReceiver will get called by the AlarmManager.
    /// </summary>
    [BroadcastReceiver]
    public class AlarmReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context? context, Intent? intent)
        {
            // A missing extra yields 0, which HandleAlarm finds in no entry unless a timer was
            // given id 0.
            var timerRequestCode = intent?.GetIntExtra(AdvancedTimerManagerPlatform.TimerRequestCodeKey, 0);

            AdvancedTimerManagerPlatform.HandleAlarm((int)timerRequestCode!);
        }
    }
}
