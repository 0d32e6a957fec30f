// Stand-in for the Android device/SDK surface: what the device stand-in records and what the host or a test
// sets on it. Lock a collection while reading it from another thread.
using System.Collections.Generic;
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

        // Launches an activity as the launcher does: created, started and resumed on the main thread (the calling
        // thread becomes the main thread if there is none yet).
        public static TActivity Launch<TActivity>() where TActivity : Activity, new()
        {
            return (TActivity)Launch(new Intent(Application.Context, typeof(TActivity)));
        }

        // Launches the activity an intent names, with that intent.
        internal static Activity Launch(Intent intent)
        {
            if (!MainThread.IsPrepared)
            {
                MainThread.Prepare();
            }
            var activity = (Activity)System.Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            activity.PerformLaunch();
            return activity;
        }
    }
}
