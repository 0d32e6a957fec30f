using DLToolkit.Forms.Controls;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// A grid of posters: two columns on phones, four on portrait and six on landscape tablets.
    /// </summary>
    public class PosterFlowListView : FlowListView
    {
        public PosterFlowListView()
        {
            FlowColumnCount = ColumnCount;
        }

        public static Thickness PosterPadding => new Thickness(Device.Idiom == TargetIdiom.Tablet ? 8 : 4);

        /// <summary>
        /// Height of a poster filling its column at the app's poster aspect ratio (-1, unset, while
        /// the screen width is unknown).
        /// </summary>
        public static double EstimatedRowHeight => App.DeviceWidth > 0 ? (App.DeviceWidth / ColumnCount - PosterPadding.HorizontalThickness) * App.PosterAspectRatio : -1;

        private static int ColumnCount => Device.Idiom != TargetIdiom.Tablet
            ? App.PosterPhoneColumnCount
            : App.DeviceWidth > App.DeviceHeight ? App.PosterTabletColumnCount : App.PosterPortraitTabletColumnCount;
    }
}
