/*
 * Implements a search box that animates between an idle state, where the placeholder sits centred,
 * and an active state, where the border slides left to reveal a cancel button and the placeholder
 * moves back to its start. The control is active while the inner entry is focused or holds text.
 * Focus and text events set two flag properties, and these refresh the shadows, the clear icon,
 * the Android tab bar and the animation. Size handlers record the border width and the placeholder
 * width, and the centred offset is computed once both are known.
 */
using System;
using System.Threading.Tasks;
using BaseTools.XamarinForms.UI.Extensions;
using Elvinia.Tickets.Views.Effects;
using Xamarin.Forms;

using VisualTreeHelper = BaseTools.XamarinForms.UI.Extensions.VisualTreeHelper;

namespace Elvinia.Tickets.Views.Search
{
    public partial class SearchBoxControl : Grid
    {
        /// <summary>
        /// Uses OneWayToSource binding, so the control writes this value and a bound source
        /// receives it. It is set from focus changes in the entry.
        /// </summary>
        public static BindableProperty IsKeyboardShownProperty = BindableProperty.Create(
            nameof(IsKeyboardShown),
            typeof(bool),
            typeof(SearchBoxControl),
            null,
            BindingMode.OneWayToSource);

        /// <summary>
        /// Milliseconds to wait before reporting the keyboard as hidden on Android, and before
        /// showing the clear icon after the entry gains focus.
        /// </summary>
        private const int KeyboardDelay = 400;

        private double _controlWidth;
        private double _searchBoxOriginalWidth;
        private double _placeholderTextWidth;
        private double _placeholderCenterPosition;

        private bool _hasContent;
        private bool _isSearchBoxFocused;
        private bool _isActive;

        /// <summary>
        /// Holds the latest border animation. Each animate method compares its own task with this
        /// one after awaiting, so a run replaced by a newer state change skips its final margin and
        /// button updates.
        /// </summary>
        private Task _actualStateChangeAnimation;

        /// <summary>
        /// Entry padding used while the clear icon is hidden. The iOS margins are also built from
        /// it.
        /// </summary>
        private readonly Thickness DefaultNativePadding = new Thickness(32, 3, 16, 3);

        public SearchBoxControl()
        {
            InitializeComponent();

            PlaceholderText.SizeChanged += OnPlaceholderSizeChanged;
            SearchBoxBorder.SizeChanged += OnSearchPanelSizeChanged;
            SearchBox.TextChanged += OnSearchTextChanged;
            SearchBox.Focused += OnSearchFieldIsFocusChanged;
            SearchBox.Unfocused += OnSearchFieldIsFocusChanged;
        }

        public event EventHandler ClearIconClicked;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Recomputes only when the width really changes. The border's width at this point is
            // taken as its untranslated width.
            if (Math.Abs(width - _controlWidth) > double.Epsilon)
            {
                _controlWidth = width;
                _searchBoxOriginalWidth = SearchBoxBorder.Width;
                DeterminePlaceholderLocation();
            }
        }

        private void OnSearchPanelSizeChanged(object sender, EventArgs e)
        {
            // Covers the case where the border had no width yet at allocation. It runs at most
            // once, because it records the width and then detaches itself.
            if (_searchBoxOriginalWidth <= 0)
            {
                _searchBoxOriginalWidth = SearchBoxBorder.Width;
                SearchBoxBorder.SizeChanged -= OnSearchPanelSizeChanged;
                DeterminePlaceholderLocation();
            }
        }

        private void OnPlaceholderSizeChanged(object sender, EventArgs e)
        {
            // The placeholder width is captured the same way, once, on its first size change.
            if (_placeholderTextWidth <= 0)
            {
                _placeholderTextWidth = PlaceholderText.Width;
                PlaceholderText.SizeChanged -= OnPlaceholderSizeChanged;
                DeterminePlaceholderLocation();
            }
        }

        private void DeterminePlaceholderLocation()
        {
            // Until both widths are positive there is nothing to centre against, so the offset
            // stays unchanged.
            if (_placeholderTextWidth > 0
                && _searchBoxOriginalWidth > 0)
            {
                // For a 300-wide border, a 100-wide placeholder and a left margin of 8, the offset
                // is (300 - 100) / 2 - 8 = 92.
                var centerPosition = (_searchBoxOriginalWidth - _placeholderTextWidth) / 2;
                centerPosition -= PlaceholderText.Margin.Left;

                _placeholderCenterPosition = centerPosition;
                // While active, the placeholder stays at its start position.
                PlaceholderText.TranslationX = IsActive ? 0 : _placeholderCenterPosition;
            }
        }

        private async void OnSearchFieldIsFocusChanged(object sender, EventArgs e)
        {
            var isFocused = SearchBox.IsFocused;

            IsSearchBoxFocused = isFocused;

            // b/c of Android's buggy keyboard behaviour
            if (Device.RuntimePlatform == Device.Android && !isFocused)
            {
                await Task.Delay(KeyboardDelay);
            }

            // This is set after the Android delay, so a quick refocus still ends with the value
            // true.
            IsKeyboardShown = isFocused;
        }

        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            IsSearchBoxHasContent = !string.IsNullOrEmpty(SearchBox.Text);
        }

        public bool IsSearchBoxHasContent
        {
            get => _hasContent;
            set
            {
                // Setters act only on real changes, so typing more text does not restart the
                // animations or clear icon updates.
                if (_hasContent != value)
                {
                    _hasContent = value;
                    OnHasContentChanged();
                    RefreshIsActive();
                }
            }
        }

        public bool IsSearchBoxFocused
        {
            get => _isSearchBoxFocused;
            set
            {
                if (_isSearchBoxFocused != value)
                {
                    _isSearchBoxFocused = value;
                    BackgroundBorder.SetHasShadow(SearchBoxBorder, _isSearchBoxFocused);
                    BackgroundBorder.SetHasShadow(SearchBoxBorderLeftPart, _isSearchBoxFocused);

                    UpdateBottomBarVisibility();
                    UpdateClearIcon(true);
                    RefreshIsActive();
                }
            }
        }

        public bool IsKeyboardShown
        {
            get => (bool)GetValue(IsKeyboardShownProperty);
            set => SetValue(IsKeyboardShownProperty, value);
        }

        /// <summary>
        /// On Android, focusing hides the tab bar at once. Unfocusing restores it after 250 ms, and
        /// only if focus has not come back in the meantime.
        /// </summary>
        private async void UpdateBottomBarVisibility()
        {
            if (Device.RuntimePlatform != Device.Android)
            {
                return;
            }

            var tabbedPage = VisualTreeHelper.FindAncestor<TabbedPage>(this);

            if (!_isSearchBoxFocused)
            {
                await Task.Delay(250);

                if (_isSearchBoxFocused)
                {
                    return;
                }
            }

            TabbedPageEffect.SetIsTabBarVisible(tabbedPage, !_isSearchBoxFocused);
        }

        private async void UpdateClearIcon(bool isCalledOnFocusChanged)
        {
            // The icon is shown only when the entry is focused and holds text.
            var shouldShowIcon = IsSearchBoxFocused && IsSearchBoxHasContent;

            if (ClearIcon.IsVisible == shouldShowIcon)
            {
                return;
            }

            if (shouldShowIcon)
            {
                if (isCalledOnFocusChanged)
                {
                    // After a focus change, waiting lets the keyboard settle before the icon
                    // appears.
                    await Task.Delay(KeyboardDelay);
                }

                // Focus or text may have changed during the wait, so the condition is checked
                // again before showing the icon.
                shouldShowIcon = IsSearchBoxFocused && IsSearchBoxHasContent;
                if (shouldShowIcon && ClearIcon.IsVisible == false)
                {
                    // The right padding grows from 16 to 32, which leaves room for the clear icon.
                    TextInputExtensions.SetNativePadding(SearchBox, new Thickness(32, 3));
                    ClearIcon.IsVisible = true;
                }
            }
            else
            {
                TextInputExtensions.SetNativePadding(SearchBox, DefaultNativePadding);
                ClearIcon.IsVisible = false;
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnIsActiveChanged();
                }
            }
        }

        private void RefreshIsActive()
        {
            // With text present the control stays active even after losing focus, so the
            // placeholder and border do not slide back.
            IsActive = IsSearchBoxHasContent || IsSearchBoxFocused;
        }

        private void OnHasContentChanged()
        {
            UpdateClearIcon(false);
            // The placeholder is hidden whenever the entry holds text.
            PlaceholderText.Opacity = IsSearchBoxHasContent ? 0 : 1;
        }

        private async void OnIsActiveChanged()
        {
            if (IsActive)
            {
                await AnimateFocusing();
            }
            else
            {
                await AnimateUnfocusing();
            }
        }

        private async Task AnimateFocusing()
        {
            // Running animations are cancelled first, so the new one starts from the current
            // position.
            SearchBoxBorder.CancelAnimations();
            PlaceholderText.CancelAnimations();

            // The border slides left by exactly the cancel button's width to uncover it.
            var animation = SearchBoxBorder.TranslateTo(-CancelButton.Width, 0, 250, Easing.CubicInOut);
            PlaceholderText.TranslateTo(0, 0, 250, Easing.CubicInOut);
            _actualStateChangeAnimation = animation;

            await _actualStateChangeAnimation;

            // Only the most recent state change applies the margin and enables the cancel button.
            if (animation == _actualStateChangeAnimation)
            {
                Thickness paddingAfter;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    paddingAfter = DefaultNativePadding;
                    // On iOS a 60-wide button gives a right margin of 16 + 60 = 76.
                    paddingAfter.Right += CancelButton.Width;
                }
                else
                {
                    paddingAfter = new Thickness(0, 0, CancelButton.Width, 0);
                }

                SearchBox.Margin = paddingAfter;
                CancelButton.Opacity = 1;
                CancelButton.InputTransparent = false;
            }
        }

        private async Task AnimateUnfocusing()
        {
            SearchBoxBorder.CancelAnimations();
            PlaceholderText.CancelAnimations();

            // The cancel button is hidden and made non-clickable at once, before the slide back
            // starts.
            CancelButton.Opacity = 0;
            CancelButton.InputTransparent = true;

            var animation = SearchBoxBorder.TranslateTo(0, 0, 250, Easing.CubicInOut);
            // The placeholder returns to the centred offset computed in
            // DeterminePlaceholderLocation.
            PlaceholderText.TranslateTo(_placeholderCenterPosition, 0, 250, Easing.CubicInOut);

            _actualStateChangeAnimation = animation;

            await _actualStateChangeAnimation;

            // A newer animation has started, so this run leaves the margin to it.
            if (_actualStateChangeAnimation != animation)
            {
                return;
            }

            if (animation == _actualStateChangeAnimation)
            {
                Thickness paddingAfter;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    paddingAfter = DefaultNativePadding;
                }
                else
                {
                    paddingAfter = new Thickness();
                }

                SearchBox.Margin = paddingAfter;
            }
        }

        /// <summary>
        /// The tap is forwarded with its original sender and arguments. Subscribers handle the
        /// result, because this method does not clear the text itself.
        /// </summary>
        private void OnClearIconClicked(object sender, EventArgs e)
        {
            ClearIconClicked?.Invoke(sender, e);
        }
    }
}
