// Stand-in for the Android device/SDK surface: what the device stand-in records and what the host or a test
// sets on it, the notifications in its shade, and intents that other apps send to the app. Lock a collection while
// reading it from another thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Android.StandIn
{
    public static class AndroidDevice
    {
        // Every intent passed to StartActivity, in order.
        public static List<Intent> StartedActivities { get; } = new List<Intent>();

        // Activities of other apps that PackageManager.QueryIntentActivities finds; none by default.
        public static List<ResolveInfo> InstalledActivities { get; } = new List<ResolveInfo>();

        // Permissions the user has granted; Activity.RequestPermissions grants them, as a user tapping Allow would.
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>();

        // The user's setting for the app's notifications; on by default, as on Android 12.
        public static bool NotificationsEnabled { get; set; } = true;

        // Activities launched and not yet finished, the top one last.
        public static List<Activity> Activities { get; } = new List<Activity>();

        // The notifications in the shade, the newest last: what each shows and what tapping it does.
        public static List<(string Title, string Text, Action Open)> Notifications { get; } = new List<(string, string, Action)>();

        // Launches an activity as the launcher does: created, started and resumed on the main thread (the calling
        // thread becomes the main thread if there is none yet).
        public static TActivity Launch<TActivity>() where TActivity : Activity, new()
        {
            return (TActivity)Launch(new Intent(Application.Context, typeof(TActivity)));
        }

        // An intent another app sends, such as a browser opening a link, on the main thread: it goes to the app's
        // activity whose intent filter matches, as a new intent to that activity when it is single-top and on top,
        // else launching it. False when no activity of the app takes it.
        public static bool SendFromAnotherApp(Intent intent)
        {
            var app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains("AndroidManifest.xml"));
            var type = app?.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Matches(intent)));
            if (type == null)
            {
                return false;
            }
            Activity top;
            lock (Activities)
            {
                top = Activities.LastOrDefault();
            }
            if (top?.GetType() == type && type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop)
            {
                top.PerformNewIntent(intent);
            }
            else
            {
                Launch(intent, type);
            }
            return true;
        }

        // Launches the activity an intent names (or the given one), with that intent.
        internal static Activity Launch(Intent intent, Type type = null)
        {
            if (!MainThread.IsPrepared)
            {
                MainThread.Prepare();
            }
            var activity = (Activity)System.Activator.CreateInstance(type ?? intent.ComponentType);
            activity.Intent = intent;
            activity.PerformLaunch();
            return activity;
        }
    }
}
