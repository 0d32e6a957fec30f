/*
 * Reads the installed package's version, build number, label and id through PackageManager,
 * querying it anew on each access, and opens or returns the app's store listing. CloseApp finishes
 * the current activity when one exists.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Plugin.CurrentActivity;

namespace Elvinia.Tickets.Services
{
    public class DroidApplicationInfoService : IApplicationInfoService
    {
        private static Context Context => Application.Context;

        private static PackageInfo PackageInfo => Context.PackageManager.GetPackageInfo(Context.PackageName, 0);

        /// <summary>
        /// LongVersionCode combines the major and minor version codes into one long.
        /// </summary>
        public string BuildNumber => PackageInfo.LongVersionCode.ToString();

        public string Version => PackageInfo.VersionName;

        public string ApplicationName => PackageInfo.ApplicationInfo.LoadLabel(Context.PackageManager);

        public string Id => Context.PackageName;

        // The store app's page when a store app is installed, else the store's web page.
        public Task OpenAppStoreDetails()
        {
            // NewTask is required because the intent is started from the application context, not
            // from an activity.
            var intent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse("market://details?id=" + Id)).SetFlags(ActivityFlags.NewTask);
            // MatchDefaultOnly counts only activities that accept the default category, which
            // implicit startActivity calls require.
            if (Context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly).Count == 0)
                intent.SetData(Android.Net.Uri.Parse(StoreLink));
            Context.StartActivity(intent);
            return Task.CompletedTask;
        }

        public void CloseApp()
        {
            CrossCurrentActivity.Current.Activity?.Finish();
        }

        public Task<string> GetLinkToAppStore()
        {
            return Task.FromResult(StoreLink);
        }

        private string StoreLink => "https://play.google.com/store/apps/details?id=" + Id;
    }
}
