// Stand-in for the unserved package Plugin.StoreReview: opens the app's store page through the
// platform's URI opener (Xamarin.Forms Device.OpenUri, served by the device stand-in); an in-app review
// prompt shows nothing, as no store is reachable here.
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
        public void OpenStoreReviewPage(string appId)
        {
            Device.OpenUri(new Uri("market://details?id=" + appId));
        }

        public void RequestReview()
        {
        }
    }
}
