// Stand-in for the unserved package Plugin.StoreReview: opens the app's store page through the
// platform's URI opener (Xamarin.Forms Device.OpenUri, served by the device stand-in) and counts the
// in-app review prompts asked for, as no store is reachable here.
using System;
using Xamarin.Forms;

namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static bool IsSupported => true;

        public static StoreReviewImplementation Current { get; } = new StoreReviewImplementation();
    }

    public class StoreReviewImplementation
    {
        public int ReviewRequestCount { get; private set; }

        public void OpenStoreReviewPage(string appId)
        {
            Device.OpenUri(new Uri("market://details?id=" + appId));
        }

        public void RequestReview()
        {
            ReviewRequestCount++;
        }
    }
}
