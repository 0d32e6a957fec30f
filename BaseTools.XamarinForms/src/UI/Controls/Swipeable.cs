/*
 * Gives a list row a swipe to reveal actions. SwipeableLayout stacks BackgroundContent under
 * MainContent in a Grid and moves MainContent with its own pan and tap recognizers. Whether the
 * row snaps open or closed is decided when the pan ends. Opening a row reports it to the enclosing
 * SwipeableListView, which closes the row that was open before and remembers the new one.
 * SwipeableCell resets its row when it leaves the screen, so a cell that comes back starts closed.
 */
using System;
using System.Windows.Input;
using BaseTools.Core.Utility;
using BaseTools.XamarinForms.UI.Extensions;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Controls
{
    /// <summary>
    /// A row whose MainContent slides left under a horizontal pan to reveal BackgroundContent
    /// (the actions, kept at the right edge). A tap closes an open row, otherwise it runs
    /// TappedCommand with the row's BindingContext.
    /// </summary>
    public class SwipeableLayout : Grid
    {
        /// <summary>
        /// Both content properties share one handler; the flag decides where the new view goes.
        /// </summary>
        public static readonly BindableProperty MainContentProperty = BindableProperty.Create(nameof(MainContent), typeof(View), typeof(SwipeableLayout), null,
            propertyChanged: (b, o, n) => ((SwipeableLayout)b).ReplaceChild((View)o, (View)n, false));

        public static readonly BindableProperty BackgroundContentProperty = BindableProperty.Create(nameof(BackgroundContent), typeof(View), typeof(SwipeableLayout), null,
            propertyChanged: (b, o, n) => ((SwipeableLayout)b).ReplaceChild((View)o, (View)n, true));

        /// <summary>
        /// Turning the swipe off snaps the row shut without animation. Turning it on changes
        /// nothing.
        /// </summary>
        public static readonly BindableProperty IsSwipeEnabledProperty = BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(SwipeableLayout), true,
            propertyChanged: (b, o, n) =>
            {
                if (!(bool)n)
                {
                    ((SwipeableLayout)b).Close(false);
                }
            });

        public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(SwipeableLayout), null);

        private bool _isPanning;
        /// <summary>
        /// The translation when the pan started, so a pan on an open row continues from
        /// -RevealWidth rather than from 0.
        /// </summary>
        private double _panStartX;

        public SwipeableLayout()
        {
            var pan = new PanGestureRecognizer();
            pan.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(pan);

            var tap = new TapGestureRecognizer();
            tap.Tapped += OnTapped;
            GestureRecognizers.Add(tap);
        }

        public View MainContent
        {
            get => (View)GetValue(MainContentProperty);
            set => SetValue(MainContentProperty, value);
        }

        public View BackgroundContent
        {
            get => (View)GetValue(BackgroundContentProperty);
            set => SetValue(BackgroundContentProperty, value);
        }

        public bool IsSwipeEnabled
        {
            get => (bool)GetValue(IsSwipeEnabledProperty);
            set => SetValue(IsSwipeEnabledProperty, value);
        }

        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        /// <summary>
        /// Set by Open and Close as soon as they are called, before their animation finishes.
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// Uses the measured width once it is laid out, and WidthRequest before that, clamped at 0.
        /// Example: an unlaid background with WidthRequest 120 gives 120. An unset WidthRequest
        /// (-1) gives 0, which turns swiping off.
        /// </summary>
        private double RevealWidth => BackgroundContent == null ? 0 : BackgroundContent.Width > 0 ? BackgroundContent.Width : Math.Max(BackgroundContent.WidthRequest, 0);

        /// <summary>
        /// False while a swipe is under way: the platform then keeps the parent list from taking
        /// the gesture.
        /// </summary>
        public bool CheckGestureStatus()
        {
            return !_isPanning;
        }

        public void Open()
        {
            // With nothing to reveal, the row and IsOpen stay as they are.
            if (MainContent == null || RevealWidth <= 0)
            {
                return;
            }

            IsOpen = true;
            // The 150 ms animation is not awaited; IsOpen is already true while it runs.
            MainContent.TranslateTo(-RevealWidth, 0, 150);
            // Reported after IsOpen is set, so the list can tell this row apart from the one it
            // closes.
            this.FindAncestor<SwipeableListView>()?.OnLayoutOpened(this);
        }

        public void Close(bool animated = true)
        {
            // Cleared even when there is no main content to move.
            IsOpen = false;
            if (MainContent == null)
            {
                return;
            }

            if (animated)
            {
                MainContent.TranslateTo(0, 0, 150);
            }
            else
            {
                // Without animation, the row jumps back at once; this is used when swiping is
                // disabled or the cell disappears.
                MainContent.TranslationX = 0;
            }
        }

        private void ReplaceChild(View oldView, View newView, bool isBackground)
        {
            if (oldView != null)
            {
                Children.Remove(oldView);
            }

            if (newView == null)
            {
                return;
            }

            // The background is aligned to the right edge and inserted first, so MainContent,
            // added after it, draws on top.
            if (isBackground)
            {
                newView.HorizontalOptions = LayoutOptions.End;
                Children.Insert(0, newView);
            }
            else
            {
                Children.Add(newView);
            }
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // While disabled or with nothing to reveal, every pan status is ignored.
            if (!IsSwipeEnabled || MainContent == null || RevealWidth <= 0)
            {
                return;
            }

            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    _isPanning = true;
                    _panStartX = MainContent.TranslationX;
                    break;
                case GestureStatus.Running:
                    // Clamped between -RevealWidth and 0. Example: with RevealWidth 120, starting
                    // closed and dragging TotalX -200 gives -120. Starting open and dragging +30
                    // gives -90.
                    MainContent.TranslationX = Math.Min(0, Math.Max(-RevealWidth, _panStartX + e.TotalX));
                    break;
                // Completed and Canceled both snap the row, using half the reveal width as the
                // threshold. With a width of 120, -70 opens it and -50 closes it.
                default:
                    _isPanning = false;
                    if (MainContent.TranslationX < -RevealWidth / 2)
                    {
                        Open();
                    }
                    else
                    {
                        Close();
                    }

                    break;
            }
        }

        private void OnTapped(object sender, EventArgs e)
        {
            // A tap on an open row only closes it and does not run the command.
            if (IsOpen)
            {
                Close();
            }
            else
            {
                // The row's BindingContext, usually its list item, is the command parameter.
                TappedCommand.InvokeSafe(BindingContext);
            }
        }
    }

    /// <summary>
    /// A ViewCell holding a SwipeableLayout; the row closes when the cell leaves the screen.
    /// </summary>
    public class SwipeableCell : ViewCell
    {
        protected override void OnDisappearing()
        {
            // Closes without animation, since the cell is no longer visible.
            base.OnDisappearing();
            (View as SwipeableLayout)?.Close(false);
        }
    }

    /// <summary>
    /// A ListView of SwipeableCell rows: opening a row closes the one open before, and scrolling
    /// closes it.
    /// </summary>
    public class SwipeableListView : ListView
    {
        /// <summary>
        /// Only one open row is tracked. The weak reference keeps the list from holding a removed
        /// row alive.
        /// </summary>
        private WeakReference<SwipeableLayout> _openLayout;

        public SwipeableListView()
        {
            // Passing null excludes no row, so any scroll closes the row that is open.
            Scrolled += (s, e) => CloseOpenLayout(null);
        }

        internal void OnLayoutOpened(SwipeableLayout layout)
        {
            // The opening row is excluded, so reopening the same row does not close it.
            CloseOpenLayout(layout);
            _openLayout = new WeakReference<SwipeableLayout>(layout);
        }

        private void CloseOpenLayout(SwipeableLayout except)
        {
            // The IsOpen check skips a row that was already closed, for example by a tap.
            if (_openLayout != null && _openLayout.TryGetTarget(out var open) && open != except && open.IsOpen)
            {
                open.Close();
            }
        }
    }
}
