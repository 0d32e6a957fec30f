/*
 * Code-behind for an event details page whose details text collapses behind a tap-to-expand
 * control. When the bound view model's Movies list has items, the details area is capped at
 * DetailsViewMaxHeight with the expander shown. When the list is empty, the area sizes to the full
 * text. Expand and collapse events swap which of two labels is visible by opacity.
 * HideShowMoreForShortDetails runs after each refresh and on label resize, and drops the expander
 * whenever the full text already fits.
 */
using Elvinia.Tickets.Views.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.Views.EventDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventDetailsPage : ContentPage
    {
        /// <summary>
        /// Height of the collapsed details area, and also the limit below which the text counts as
        /// short enough to show in full.
        /// </summary>
        public const double DetailsViewMaxHeight = 120;

        protected TapGestureRecognizer DetailsTapGestureRecognizer;

        private HeaderTransitionAnimation _headerAnimation;

        public EventDetailsViewModel ViewModel
        {
            get =>
                (EventDetailsViewModel)BindingContext;
        }

        public EventDetailsPage()
        {
            InitializeComponent();

            DetailsTapGestureRecognizer = new TapGestureRecognizer();
            // Tapping anywhere on the details content toggles the expander, and its ExpanderAction
            // events then swap the two labels.
            DetailsTapGestureRecognizer.Tapped += (object sender, EventArgs args) =>
            {
                DetailsExpander.IsChecked = !DetailsExpander.IsChecked;
            };

            ExpanderAction.BeforeExpanding += (object sender, EventArgs args) =>
            {
                DetailsSmallLabel.Opacity = 0;
                DetailsLargeLabel.Opacity = 1;
            };

            ExpanderAction.AfterCollapsed += (object sender, EventArgs args) =>
            {
                DetailsLargeLabel.Opacity = 0;
                DetailsSmallLabel.Opacity = 1;
            };

            // Before the first layout Height is -1 and the short-text check is skipped; this reruns
            // it with the measured height.
            DetailsLargeLabel.SizeChanged += (object sender, EventArgs args) =>
            {
                HideShowMoreForShortDetails();
            };

            _headerAnimation = new HeaderTransitionAnimation(PosterLargeView, PosterSmallView, MainScrollView);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is EventDetailsViewModel ViewModel)
            {
                // Each change to the movie data reruns the layout choice, so the details area
                // follows the item count.
                ViewModel.Movies.DataStatus.DataChanged += (object s, ViewModels.Common.ValueChangedEventArgs<System.Collections.Generic.IList<EventMovieViewModel>> e) =>
                    RefreshDetails();

                RefreshDetails();
            }
        }

        private async void RefreshDetails()
        {
            if (ViewModel?.Movies?.Items is IList<EventMovieViewModel> items && items.Count > 0)
            {
                DetailsView.HeightRequest = DetailsViewMaxHeight;
                DetailsExpander.IsVisible = true;
                DetailsSmallLabel.IsVisible = true;
                DetailsLargeLabel.Opacity = 0;

                // Clearing before adding keeps repeated refreshes from attaching the same
                // recognizer more than once.
                DetailsContentView.GestureRecognizers.Clear();
                DetailsContentView.GestureRecognizers.Add(DetailsTapGestureRecognizer);
            }
            else
            {
                // A height request of -1 lets the view size itself to the full text.
                DetailsView.HeightRequest = -1;

                DetailsExpander.IsVisible = false;
                DetailsSmallLabel.IsVisible = false;
                DetailsLargeLabel.Opacity = 1;

                DetailsContentView.GestureRecognizers.Remove(DetailsTapGestureRecognizer);
            }
            // Runs last so that a measured short text overrides the collapsed layout chosen above.
            HideShowMoreForShortDetails();
        }

        private void HideShowMoreForShortDetails()
        {
            double heightOfDetails = DetailsLargeLabel.Height;
            if (heightOfDetails < 0)
                return;
            // For example, a measured height of 90 sets the view to 90 and hides the expander,
            // while 200 stays collapsed at 120.
            if (heightOfDetails <= DetailsViewMaxHeight)
            {
                DetailsView.HeightRequest = heightOfDetails;

                DetailsExpander.IsVisible = false;
                DetailsSmallLabel.IsVisible = false;
                DetailsLargeLabel.Opacity = 1;

                DetailsContentView.GestureRecognizers.Remove(DetailsTapGestureRecognizer);
            }
        }
    }
}
