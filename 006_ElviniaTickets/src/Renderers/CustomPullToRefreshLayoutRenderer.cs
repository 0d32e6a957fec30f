// The pull-to-refresh layout of a RefreshView that CustomScrollViewRenderer pauses while a nested scroll view is
// touched: a swipe-refresh layout that takes its enabled state back from its RefreshView.
using Android.Content;
using AndroidX.SwipeRefreshLayout.Widget;
using Xamarin.Forms;

namespace Elvinia.Tickets.Renderers
{
    public class CustomPullToRefreshLayoutRenderer : SwipeRefreshLayout
    {
        public CustomPullToRefreshLayoutRenderer(Context context)
            : base(context)
        {
        }

        public RefreshView RefreshView { get; set; }

        public void UpdateIsSwipeToRefreshEnabled()
        {
            Enabled = RefreshView?.IsEnabled ?? true;
        }
    }
}
