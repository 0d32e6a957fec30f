/*
 * Treats a device as a tablet when its smallest screen width is at least 600 dp.
 */
using Android.App;

namespace Elvinia.Tickets.Helpers
{
    public static class DeviceHelper
    {
        private const int TabletCrossover = 600;

        public static bool IsTablet(Activity activity)
        {
            return activity.Resources.Configuration.SmallestScreenWidthDp >= TabletCrossover;
        }
    }
}
