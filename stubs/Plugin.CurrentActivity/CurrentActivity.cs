// Stand-in for the unserved package Plugin.CurrentActivity: holds the current activity; after Init it follows the
// activities' lifecycle through the application's callbacks and raises ActivityStateChanged on their pauses and
// resumes.
using System;
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        event EventHandler<ActivityEventArgs> ActivityStateChanged;

        void Init(Activity activity, Bundle bundle);
    }

    public class CurrentActivityImplementation : ICurrentActivity, Application.IActivityLifecycleCallbacks
    {
        public Activity Activity { get; set; }

        public event EventHandler<ActivityEventArgs> ActivityStateChanged;

        public void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
            ((Application)Application.Context).RegisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityPaused(Activity activity)
        {
            ActivityStateChanged?.Invoke(this, new ActivityEventArgs(activity, ActivityEvent.Paused));
        }

        public void OnActivityResumed(Activity activity)
        {
            Activity = activity;
            ActivityStateChanged?.Invoke(this, new ActivityEventArgs(activity, ActivityEvent.Resumed));
        }
    }

    /// <summary>
    /// Only two of the plugin's states; it also reports Created, Started, Stopped, Destroyed and
    /// SaveInstanceState.
    /// </summary>
    public enum ActivityEvent
    {
        Resumed,
        Paused
    }

    public class ActivityEventArgs : EventArgs
    {
        public ActivityEventArgs(Activity activity, ActivityEvent ev)
        {
            Activity = activity;
            Event = ev;
        }

        public Activity Activity { get; }

        public ActivityEvent Event { get; }
    }
}
