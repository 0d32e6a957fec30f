/*
 * Renders every Xamarin.Forms TabbedPage on Android with its tab bar at the bottom. It does this
 * by flipping the whole container vertically with ScaleY = -1, then flipping the tab bar and the
 * view pager back so their content reads upright. InvertLayoutThroughScale runs on each layout
 * pass, just before the base layout. Each tab gets a custom view holding an icon and a bottom
 * indicator, and the indicator on the fifth tab follows App's account indicator. Tabs whose page
 * implements ITabBarModalContainerPage carry that page in their view Tag, so the static touch
 * handler can call ShowModalPage when the finger is lifted.
 */
using Android.Content;
using Android.Widget;
using Android.Views;
using Google.Android.Material.Tabs;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;
using Xamarin.Forms.Platform.Android;
using Elvinia.Tickets;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Renderers;
using Elvinia.Tickets.Views;
using Elvinia.Tickets.Views.Navigation;
using Java.Lang;
using System;
using Object = Java.Lang.Object;
using ComponentModel = System.ComponentModel;
using AndroidX.ViewPager.Widget;

[assembly: ExportRenderer(typeof(TabbedPage), typeof(BottomTabbedPageRenderer))]
namespace Elvinia.Tickets.Renderers
{
    public class BottomTabbedPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer
    {
        /// <summary>
        /// Tab bar height in dp; it is converted to pixels once, in _tabBarHeight.
        /// </summary>
        private const int TabBarHeightDp = 50;

        /// <summary>
        /// Read from App for the current Element on every access, so each tab setup and each
        /// property change sees the latest value.
        /// </summary>
        private bool MyAccountIndicator => App.GetMyAccountIndicator(Element);

        /// <summary>
        /// Pixel height given to each tab view, and the target height when the tab bar's bottom
        /// padding is trimmed during layout.
        /// </summary>
        private readonly int _tabBarHeight = Convert.ToInt32(FFImageLoading.Extensions.UnitsExtensions.DpToPixels(TabBarHeightDp));

        public BottomTabbedPageRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// The inversion runs first so that the scales and paddings are already set when the base
        /// lays out the children. Width and height come from the bounds as r - l and b - t.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            InvertLayoutThroughScale(b - t, r - l);

            base.OnLayout(changed, l, t, r, b);
        }

        /// <summary>
        /// Returns the first direct child that is a TabLayout, or null if there is none.
        /// </summary>
        private TabLayout GetTabLayout()
        {
            TabLayout tabs = null;

            for (var i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) is TabLayout t)
                {
                    tabs = t;
                    break;
                }
            }
            return tabs;
        }

        /// <summary>
        /// Relies on the tab's custom view, inflated from BottomTabbedPageTab in SetTabIcon,
        /// containing the BottomIndicator image. Gone is used rather than Invisible, so a hidden
        /// indicator takes no space.
        /// </summary>
        private static void SetTabIndicatorVisibility(TabLayout.Tab tab, bool indicator)
        {
            var bottomIndicator = tab.CustomView.FindViewById<ImageView>(Resource.Id.BottomIndicator);
            bottomIndicator.Visibility = indicator ? ViewStates.Visible : ViewStates.Gone;
        }

        protected override void OnElementPropertyChanged(object sender, ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only the account-indicator property and page switches can change the indicator, so
            // all other properties stop here after the base has handled them.
            if (e.PropertyName != App.MyAccountIndicatorProperty.PropertyName && e.PropertyName != nameof(Element.CurrentPage))
                return;

            var tabLayout = GetTabLayout();
            // Index 4 is assumed to be the account tab. Nothing is done if the layout has no tab
            // bar or fewer than five tabs.
            var tab = tabLayout?.GetTabAt(4);
            if (tab == null)
                return;
            // With the indicator on and MyAccountPage current, this is false and the dot hides.
            // With the indicator on and any other page current, the dot shows.
            var indicator = MyAccountIndicator && !(Element.CurrentPage is MyAccountPage);
            SetTabIndicatorVisibility(tab, indicator);
        }

        [Obsolete]
        protected override void SetTabIcon(TabLayout.Tab tab, FileImageSource icon)
        {
            base.SetTabIcon(tab, icon);

            // Replaces whatever view the base set with the app's own tab layout, so the icon is
            // then set on that layout's TabIcon image.
            tab.SetCustomView(Resource.Layout.BottomTabbedPageTab);
            var tabIcon = tab.CustomView.FindViewById<ImageView>(Resource.Id.TabIcon);
            tabIcon.SetImageResource(ResourceManager.GetDrawableByName(icon));
            // At icon time only position 4 can show the indicator, and the current page is not
            // checked, unlike in OnElementPropertyChanged.
            var indicator = tab.Position == 4 && MyAccountIndicator;
            SetTabIndicatorVisibility(tab, indicator);

            if (tab.CustomView.Parent is Android.Views.View tabView)
            {
                // The custom view's parent is the tab's own view, so its height is fixed to the
                // bar height here.
                tabView.LayoutParameters.Height = _tabBarHeight;

                // Element.Children is indexed by tab position, which relies on tabs being in the
                // same order as the pages.
                if (Element.Children[tab.Position] is ITabBarModalContainerPage page)
                {
                    //workaround
                    tabView.Tag = new JavaObjectWrapper<ITabBarModalContainerPage>
                    {
                        Obj = page
                    };

                    // The static handler receives this view as sender and reads the page back from
                    // its Tag.
                    tabView.Touch += TabViewOnClick;
                }
                else
                {
                    // Other pages clear the Tag and detach the handler, so a view that once held a
                    // modal container stops opening it. Removing a handler that was never added
                    // has no effect.
                    tabView.Tag = null;
                    tabView.Touch -= TabViewOnClick;
                }
            }
        }

        /// <summary>
        /// View.Tag only holds Java.Lang.Object, so this subclass lets a managed page reference be
        /// stored there.
        /// </summary>
        private class JavaObjectWrapper<T> : Object
        {
            public T Obj { get; set; }
        }

        private static void TabViewOnClick(object sender, TouchEventArgs e)
        {
            // Reacts only when the action value includes the Up flag, so the modal opens on
            // release rather than on press.
            if (e.Event.Action.HasFlag(MotionEventActions.Up))
            {
                //workaround
                var view = sender as Android.Views.View;
                var wrapper = view?.Tag as JavaObjectWrapper<ITabBarModalContainerPage>;

                if (wrapper != null) 
                    wrapper.Obj.ShowModalPage();
            }
        }

        /// <summary>
        /// Because the whole container is flipped, the tab bar that the base places at the top
        /// appears at the bottom. The tab bar is measured at the exact width, with at most the full
        /// height. Its height is the larger of its measured and minimum height, capped at h.
        /// </summary>
        private void InvertLayoutThroughScale(int h, int w)
        {
            ViewGroup.ScaleY = -1f;

            TabLayout tabs = null;
            ViewPager viewPager = null;

            for (var i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);

                switch (child)
                {
                    case TabLayout t:
                        tabs = t;
                        break;
                    case ViewPager t:
                        viewPager = t;
                        break;
                }
            }

            if (tabs == null)
                return;

            var widthMeasureSpec = MeasureSpecFactory.MakeMeasureSpec(w, MeasureSpecMode.Exactly);
            var heightMeasureSpec = MeasureSpecFactory.MakeMeasureSpec(h, MeasureSpecMode.AtMost);
            tabs.Measure(widthMeasureSpec, heightMeasureSpec);
            // For example, h = 1000 with a measured height of 140 and a minimum of 120 gives 140,
            // and h = 100 would cap it at 100.
            var tabsHeight = System.Math.Min(h, System.Math.Max(tabs.MeasuredHeight, tabs.MinimumHeight));

            // A hidden tab bar leaves no offset for the view pager.
            if (tabs.Visibility == ViewStates.Gone)
            {
                tabsHeight = 0;
            }
            else
            {
                // For example, a tab bar 168 px high with _tabBarHeight at 150 gets a bottom
                // padding of -18. When the bar is no taller than 150, its padding is left
                // unchanged.
                var extraPaddingBottom = tabsHeight - _tabBarHeight;
                if (extraPaddingBottom > 0)
                    tabs.SetPadding(0, 0, 0, -extraPaddingBottom);
            }

            // Flipping the tab bar a second time makes its content upright again inside the
            // flipped container.
            tabs.ScaleY = -1f;

            if (viewPager != null)
            {
                viewPager.ScaleY = -1f;
                // The pager is flipped back and given a top padding of minus the tab bar height,
                // or zero when the bar is gone.
                viewPager.SetPadding(0, -tabsHeight, 0, 0);
            }
        }
    }
}
