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

        // Permissions the user has granted; Activity.RequestPermissions records a request and grants nothing.
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>();

        public static List<string> RequestedPermissions { get; } = new List<string>();

        // Activities launched and not yet finished, the top one last.
        public static List<Activity> Activities { get; } = new List<Activity>();

        // Launches an activity as the launcher does: created, started and resumed on the main thread (the calling
        // thread becomes the main thread if there is none yet).
        public static TActivity Launch<TActivity>() where TActivity : Activity, new()
        {
            if (!MainThread.IsPrepared)
            {
                MainThread.Prepare();
            }
            var activity = new TActivity { Intent = new Intent(Application.Context, typeof(TActivity)) };
            lock (Activities)
            {
                Activities.Add(activity);
            }
            activity.PerformLaunch();
            return activity;
        }
    }
}
