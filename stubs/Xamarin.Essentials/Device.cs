// Stand-in for Xamarin.Essentials (the served 1.8.1 throws on this platform): DeviceInfo reads the device
// stand-in's Android version, and Permissions check and request through the current activity.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public enum DevicePlatform
    {
        Android,
        iOS
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static Version Version => Version.Parse(Build.VERSION.Release.Contains('.') ? Build.VERSION.Release : Build.VERSION.Release + ".0");
    }

    /// <summary>
    /// Only two statuses here; Xamarin.Essentials' enum also has Unknown, Disabled and Restricted.
    /// </summary>
    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            protected abstract string[] AndroidPermissions { get; }

            public Task<PermissionStatus> CheckStatusAsync()
            {
                var activity = Platform.CurrentActivity;
                var granted = AndroidPermissions.All(p => activity.CheckSelfPermission(p) == Permission.Granted);
                return Task.FromResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            public Task<PermissionStatus> RequestAsync()
            {
                // Returns the status as it stands right after asking; Xamarin.Essentials instead
                // completes only once the user's answer arrives.
                Platform.CurrentActivity.RequestPermissions(AndroidPermissions, 0);
                return CheckStatusAsync();
            }
        }

        public class CalendarWrite : BasePermission
        {
            protected override string[] AndroidPermissions => new[] { Android.Manifest.Permission.WriteCalendar };
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().CheckStatusAsync();
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().RequestAsync();
        }
    }
}
