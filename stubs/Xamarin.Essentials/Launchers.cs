// Stand-in for Xamarin.Essentials (the served 1.8.1 throws on this platform): Browser, Launcher and Email start
// their intents on the current activity of the device stand-in, which records them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Plugin.CurrentActivity;

namespace Xamarin.Essentials
{
    internal static class Platform
    {
        internal static Activity CurrentActivity => CrossCurrentActivity.Current.Activity;

        internal static Intent ViewIntent(Uri uri)
        {
            return new Intent().SetAction(Intent.ActionView).SetData(Android.Net.Uri.Parse(uri.AbsoluteUri)).SetFlags(ActivityFlags.NewTask);
        }

        internal static bool CanStart(Intent intent)
        {
            return CurrentActivity.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly).Count > 0;
        }
    }

    public static class Browser
    {
        /// <summary>
        /// Always starts a plain view intent; in Xamarin.Essentials the default SystemPreferred
        /// mode opens an in-app custom tab on Android.
        /// </summary>
        public static Task OpenAsync(Uri uri)
        {
            Platform.CurrentActivity.StartActivity(Platform.ViewIntent(uri));
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            var intent = Platform.ViewIntent(uri);
            if (!Platform.CanStart(intent))
            {
                return Task.FromResult(false);
            }
            Platform.CurrentActivity.StartActivity(intent);
            return Task.FromResult(true);
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            var intent = new Intent()
                .SetAction(Intent.ActionSendto)
                .SetData(Android.Net.Uri.Parse("mailto:"))
                .PutExtra(Intent.ExtraEmail, message.To?.ToArray())
                .PutExtra(Intent.ExtraSubject, message.Subject)
                .SetFlags(ActivityFlags.NewTask);
            if (!Platform.CanStart(intent))
            {
                // Xamarin.Essentials throws its FeatureNotSupportedException here, which derives
                // from NotSupportedException.
                throw new NotSupportedException("No email app is installed.");
            }
            Platform.CurrentActivity.StartActivity(intent);
            return Task.CompletedTask;
        }
    }
}
