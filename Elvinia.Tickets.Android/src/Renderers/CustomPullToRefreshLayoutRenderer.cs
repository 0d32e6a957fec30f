/*
 * SwipeRefreshLayout whose pull-to-refresh follows its RefreshView's IsEnabled and stays enabled
 * while no RefreshView is set. The value is copied only when UpdateIsSwipeToRefreshEnabled is
 * called.
 */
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
