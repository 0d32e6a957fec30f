// Stand-in for the unserved package FFImageLoading (its platform unit helpers, called by Elvinia.Tickets.Android):
// converts density-independent units to pixels by the screen's scaling factor.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Extensions
{
    public static class UnitsExtensions
    {
        public static int DpToPixels(this double dp)
        {
            return (int)Math.Round(dp * Device.Info.ScalingFactor);
        }
    }
}
