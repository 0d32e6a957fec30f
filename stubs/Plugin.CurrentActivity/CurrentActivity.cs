// Stand-in for the unserved package Plugin.CurrentActivity: holds the activity the host sets as current.
// ActivityStateChanged gets raised once the device stand-in has activity lifecycles (Init is called by no code yet).
using System;
using Android.App;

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
    }

    public class CurrentActivityImplementation : ICurrentActivity
    {
        public Activity Activity { get; set; }

        public event EventHandler<ActivityEventArgs> ActivityStateChanged;
    }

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
