// Stand-in for the Android device/SDK surface (Android.OS): the device reports Android 12 (API 31) and its
// clocks are the machine's monotonic clock in milliseconds.
using System.Diagnostics;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        S = 31
    }

    // Saved instance state; the device stand-in never kills an activity, so OnCreate always gets null.
    public class Bundle : Java.Lang.Object
    {
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.S;

            public static string Release => "12";
        }
    }

    public static class SystemClock
    {
        public static long UptimeMillis()
        {
            return (long)Stopwatch.GetElapsedTime(0).TotalMilliseconds;
        }

        public static long ElapsedRealtime()
        {
            return (long)Stopwatch.GetElapsedTime(0).TotalMilliseconds;
        }
    }
}
