/*
 * Asks the user whether to rate the app, once a waiting period from the stored first-run date has
 * passed. Then it either opens a store review or records the answer. A seven-day wait starts from
 * the first-run date. "Remind me later" restarts the wait, while rating or declining turns the
 * prompt off by clearing IsAppReviewEnabled.
 */
using System;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.SharedPreferences;
using Elvinia.Tickets.Resources;
using Acr.UserDialogs;
using Plugin.StoreReview;
using Xamarin.Forms;

namespace Elvinia.Tickets.Services
{
    public class StoreReviewService : IStoreReviewService
    {
        private static readonly TimeSpan ReviewMinimalInterval = TimeSpan.FromDays(7);
        private static readonly Version MinIosNativeReviewVersion = new Version(10, 3);

        private readonly IExtendedUserDialogs _userDialogs;
        private readonly bool _useStoreReview;

        public StoreReviewService(IUserDialogs userDialogs, IDeviceService deviceService)
        {
            // Android, or any device whose system version is below 10.3, opens the store's review
            // page. Other devices use the native in-app review request.
            _useStoreReview = Device.RuntimePlatform == Device.Android || deviceService.SystemVersionNumber < MinIosNativeReviewVersion;
            _userDialogs = userDialogs as IExtendedUserDialogs;
            // An unset date, equal to the DateTime default, starts the seven-day wait from now.
            if (Settings.AppReviewFirstRunDate == default(DateTime))
            {
                ResetFirstRunDate();
            }
        }

        public bool IsSupported => CrossStoreReview.IsSupported;

        public async Task RequestReview(string appId)
        {
            if (!Settings.IsAppReviewEnabled)
            {
                return;
            }

            // Example: a first-run date on day 0 keeps the prompt hidden until day 7.
            if (Settings.AppReviewFirstRunDate + ReviewMinimalInterval > DateTime.UtcNow)
            {
                return;
            }

            var config = new ConfirmNeutralConfig
            {
                Title = StringResources.StoreReview_RateAppTitle,
                Message = StringResources.StoreReview_RateAppMessage,
                OkText = StringResources.StoreReview_RateApp,
                NeutralText = StringResources.StoreReview_RemindMeLater,
                CancelText = StringResources.StoreReview_NoThanks,
            };

            var result = await _userDialogs.ConfirmNeutralAsync(config);
            if (result == ConfirmResult.Ok)
            {
                if (_useStoreReview)
                {
                    CrossStoreReview.Current.OpenStoreReviewPage(appId);
                }
                else
                {
                    CrossStoreReview.Current.RequestReview();
                }

                Settings.IsAppReviewEnabled = false;
            }
            else if (result == ConfirmResult.Cancel)
            {
                Settings.IsAppReviewEnabled = false;
            }
            else
            {
                // Any result other than Ok or Cancel counts as "remind me later" and restarts the
                // seven-day wait.
                ResetFirstRunDate();
            }
        }

        private void ResetFirstRunDate()
        {
            Settings.AppReviewFirstRunDate = DateTime.UtcNow;
        }
    }
}
