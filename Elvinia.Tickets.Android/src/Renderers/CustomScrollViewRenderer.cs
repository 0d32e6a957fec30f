/*
 * Android renderer for an ExtendedScrollView. It lets touch handling go ahead only while
 * IsScrollingEnabled is true. For a nested scroll view, while a finger is down or moving it stops
 * ancestors from intercepting touches and turns off the nearest SwipeRefreshLayout ancestor, then
 * restores both on release. The two lock flags are linked through their property setters. Below
 * API 22, attaching an element also starts a loop that re-requests layout of the content once per
 * second until Dispose clears the flag.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Xamarin.Forms.Platform.Android;
using Elvinia.Tickets.Views.Controls;
using ScrollView = Android.Widget.ScrollView;

namespace Elvinia.Tickets.Renderers
{
    public class CustomScrollViewRenderer : ScrollViewRenderer
    {
        #region Fields  
        /// <summary>
        /// Set when the periodic layout loop starts and checked on every pass; Dispose clears it to
        /// end the loop, and while it is set a second loop cannot start.
        /// </summary>
        private bool _shouldBeUpdated;
        private bool _canLockExternalScroll;
        private bool _isExternalScrollLocked;
        /// <summary>
        /// The ancestor refresh layout that this renderer turned off while locked, kept so the
        /// unlock branch can turn it back on; it is null when nothing was turned off.
        /// </summary>
        private SwipeRefreshLayout _refreshLayout;
        #endregion

        #region Constructors
        public CustomScrollViewRenderer (Context context) : base (context)
        {
        }
        #endregion

        #region Properties
        ExtendedScrollView ExtendedScrollView { get; set; }
        #endregion

        #region Overriden Methods  
        protected override void OnElementChanged (VisualElementChangedEventArgs e)
        {
            base.OnElementChanged (e);

            if (Element == null)
                return;

            // This is null for elements of any other type, and then the touch overrides behave
            // exactly like the base renderer.
            ExtendedScrollView = e.NewElement as ExtendedScrollView;

            // This runs on every element change; the guard inside LaunchAutoUpdate keeps it to a
            // single loop.
            LaunchAutoUpdate ();
        }

        public override bool OnTouchEvent (MotionEvent ev)
        {
            if (ExtendedScrollView != null && ExtendedScrollView.IsNestedScrollView)
            {
                // Down and Move raise both flags. Up and Cancel lower only CanLockExternalScroll,
                // whose setter then also clears IsExternalScrollLocked. Other actions leave the
                // state as it is.
                switch (ev.Action)
                {
                    case MotionEventActions.Down:
                    case MotionEventActions.Move:
                        CanLockExternalScroll = true;
                        IsExternalScrollLocked = true;
                        break;
                    case MotionEventActions.Up:
                    case MotionEventActions.Cancel:
                        CanLockExternalScroll = false;
                        break;
                }
            }

            // With no ExtendedScrollView the result stays true, so the base renderer alone
            // decides.
            var result = true;

            if (ExtendedScrollView != null)
            {
                result = ExtendedScrollView.IsScrollingEnabled;
            }

            // The && short-circuits: when scrolling is disabled, base.OnTouchEvent is never called
            // and the event is reported as unhandled.
            return result && base.OnTouchEvent (ev);
        }

        public override bool OnInterceptTouchEvent (MotionEvent ev)
        {
            var result = true;

            if (ExtendedScrollView != null)
            {
                result = ExtendedScrollView.IsScrollingEnabled;
            }

            // Returning false means this view never intercepts, so its children receive the whole
            // gesture while scrolling is disabled.
            return result && base.OnInterceptTouchEvent (ev);
        }

        bool CanLockExternalScroll
        {
            get => _canLockExternalScroll;
            set
            {
                if (_canLockExternalScroll != value)
                {
                    _canLockExternalScroll = value;

                    // Lowering the flag to false forces the lock off, which releases the parent.
                    // Raising it to true leaves the lock unchanged.
                    IsExternalScrollLocked &= _canLockExternalScroll;
                }
            }
        }

        bool IsExternalScrollLocked
        {
            get => _isExternalScrollLocked;
            set
            {
                if (_isExternalScrollLocked != value)
                {
                    _isExternalScrollLocked = value;

                    if (Parent != null)
                    {
                        // The setter acts only on a real change, so a Down followed by many Moves
                        // sends this request to the ancestors just once.
                        Parent.RequestDisallowInterceptTouchEvent (_isExternalScrollLocked);

                        ToggleDisablingOfParentPullToRefresh ();
                    }
                }
            }
        }

        void ToggleDisablingOfParentPullToRefresh ()
        {
            if (IsExternalScrollLocked)
            {
                _refreshLayout = null;

                IViewParent parent = Parent;

                // Walks up the ancestor chain and stops at the first SwipeRefreshLayout it finds.
                while (parent != null)
                {
                    if (parent is SwipeRefreshLayout refreshLayout)
                    {
                        _refreshLayout = refreshLayout;
                        break;
                    }

                    parent = parent.Parent;
                }

                // A layout that is refreshing right now is left alone and forgotten, so the unlock
                // branch will not touch it.
                if (_refreshLayout != null && !_refreshLayout.Refreshing)
                {
                    _refreshLayout.Enabled = false;
                }
                else
                {
                    _refreshLayout = null;
                }
            }
            else
            {
                if (_refreshLayout != null)
                {
                    // A CustomPullToRefreshLayoutRenderer is asked to recompute its own enabled
                    // state through UpdateIsSwipeToRefreshEnabled rather than being forced on.
                    if (_refreshLayout is CustomPullToRefreshLayoutRenderer rendererLayout)
                    {
                        rendererLayout.UpdateIsSwipeToRefreshEnabled ();
                    }
                    else
                    {
                        _refreshLayout.Enabled = true;
                    }
                }

                _refreshLayout = null;
            }
        }

        async void LaunchAutoUpdate ()
        {
            // At API level 22 and above the method returns at once, so the loop only runs on older
            // versions.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 22)
            {
                return;
            }

            if (_shouldBeUpdated)
            {
                return;
            }

            _shouldBeUpdated = true;

            while (_shouldBeUpdated)
            {
                // Takes the first child. If that child is a HorizontalScrollView, it goes one
                // level deeper to that view's content, and it requests layout only when the result
                // is a ViewGroup.
                View actual = GetChildAt (0);

                var horizontalScrollView = actual as HorizontalScrollView;
                if (horizontalScrollView != null)
                {
                    actual = horizontalScrollView.GetChildAt (0);
                }

                var viewGroup = actual as ViewGroup;
                if (viewGroup != null)
                {
                    viewGroup.RequestLayout ();
                }

                // Waits one second between passes; the loop stops at the first check after Dispose
                // has cleared the flag.
                await Task.Delay (1000);
            }
        }

        protected override void Dispose (bool disposing)
        {
            // The flag is cleared before base disposal so that the pending loop ends instead of
            // touching a disposed view.
            _shouldBeUpdated = false;

            base.Dispose (disposing);
        }
        #endregion
    }
}
