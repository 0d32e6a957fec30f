/*
 * Swaps a large header for a small one as a ScrollView scrolls. The swap is a 250 ms cross-fade,
 * and the small header moves with the scroll. The constructor hides the small header, makes it
 * ignore input, and subscribes to Scrolled.
 */
using System;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    public class HeaderTransitionAnimation
    {
        private readonly View _posterLargeView;
        private readonly ScrollView _mainScrollView;
        private readonly View _posterSmallView;

        public HeaderTransitionAnimation(View largeHeader, View smallHeader, ScrollView scrollView)
        {
            _posterLargeView = largeHeader;
            _posterSmallView = smallHeader;
            _posterSmallView.Opacity = 0;
            _posterSmallView.InputTransparent = true;
            _mainScrollView = scrollView;
            _mainScrollView.Scrolled += OnMainScrollViewScrolled;
        }

        private void OnMainScrollViewScrolled(object sender, ScrolledEventArgs e)
        {
            AnimateHeaderTransition(e);
        }

        private void AnimateHeaderTransition(ScrolledEventArgs args)
        {
            // Example: a large header of 300 and a small one of 100 give a difference of 200, so
            // collapse starts past a ScrollY of about 153.8.
            var headerDifference = _posterLargeView.Height - _posterSmallView.Height;
            var mainOffset = headerDifference / 1.3;

            var scrollViewHeight = _mainScrollView.ContentSize.Height - _mainScrollView.Height;
            // If the content can scroll less than the threshold, the header stays large and the
            // small header's translation is not updated.
            if (scrollViewHeight < mainOffset)
            {
                IsHeaderCollapsed = false;
                return;
            }
            else
            {
                IsHeaderCollapsed = args.ScrollY > mainOffset;
            }

            // The small header moves up with the scroll until ScrollY reaches the difference. For
            // the 200 example, a ScrollY of 50 gives 150.
            var mainProgress = headerDifference > args.ScrollY ? headerDifference - args.ScrollY : 0;

            // added to not to get the empty view at the bottom after scrolling to bottom
            var heightDifference = headerDifference - scrollViewHeight;
            // When the scrollable range is shorter than the header difference, the offset is
            // reduced by the shortfall. A range of 180 against 200 lowers 150 to 130.
            if (heightDifference > 0)
            {
                mainProgress -= heightDifference;
            }

            mainProgress = Math.Max(mainProgress, 0);
            _posterSmallView.TranslationY = mainProgress;
        }

        private bool _isHeaderCollapsed;
        private bool IsHeaderCollapsed
        {
            get => _isHeaderCollapsed;
            set
            {
                // The fades run only when the state flips, not on every scroll event.
                if (_isHeaderCollapsed != value)
                {
                    _isHeaderCollapsed = value;
                    if (_isHeaderCollapsed)
                    {
                        ToSmallHeader();
                    }
                    else
                    {
                        ToLargeHeader();
                    }

                }
            }
        }

        private void ToSmallHeader()
        {
            // Animations still running are cancelled first, so a quick reversal does not fight a
            // fade already in progress.
            _posterLargeView.CancelAnimations();
            _posterSmallView.CancelAnimations();
            _posterLargeView.FadeTo(0, 250, Easing.CubicOut);
            _posterSmallView.FadeTo(1, 250, Easing.CubicOut);
            _posterSmallView.InputTransparent = false;
        }

        private void ToLargeHeader()
        {
            _posterLargeView.CancelAnimations();
            _posterSmallView.CancelAnimations();

            _posterLargeView.FadeTo(1, 250, Easing.CubicIn);
            _posterSmallView.FadeTo(0, 250, Easing.CubicOut);
            _posterSmallView.InputTransparent = true;
        }
    }
}
