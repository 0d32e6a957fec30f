// Stand-in for the Android device/SDK surface (Android.OS): the device reports Android 12 (API 31), its clocks
// are the machine's monotonic clock in milliseconds, and a bundle really holds its values.
using System.Collections.Generic;
using System.Diagnostics;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        LollipopMr1 = 22,
        N = 24,
        S = 31
    }

    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    // Saved instance state; the device stand-in never kills an activity, so OnCreate always gets null.
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public bool GetBoolean(string key, bool defaultValue)
        {
            return _values.TryGetValue(key, out var value) && value is bool b ? b : defaultValue;
        }

        public int GetInt(string key, int defaultValue)
        {
            return _values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
        }

        public long GetLong(string key, long defaultValue)
        {
            return _values.TryGetValue(key, out var value) && value is long l ? l : defaultValue;
        }

        public void PutBoolean(string key, bool value)
        {
            _values[key] = value;
        }

        public void PutInt(string key, int value)
        {
            _values[key] = value;
        }

        public void PutLong(string key, long value)
        {
            _values[key] = value;
        }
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
