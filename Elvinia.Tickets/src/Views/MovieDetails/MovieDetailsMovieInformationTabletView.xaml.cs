/*
 * Lays out the movie-details information sections in a flex panel and shows an age-rating help
 * popup when the age rating view is tapped. When the width changes, the five sections are set to
 * two per row on wide screens or one per row on narrow ones. The popup is positioned again each
 * time its size changes, so it sits next to the tapped view.
 */
using Elvinia.Tickets.Helpers;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Elvinia.Tickets.Extensions.Xaml;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Views.Controls;

namespace Elvinia.Tickets.Views.MovieDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MovieDetailsMovieInformationTabletView : FlexLayout
    {
        private const int MinTabletWidth = 600;
        /// <summary>
        /// This is the last allocated width. It starts at 0, so the first positive width always
        /// sets the basis.
        /// </summary>
        private double _width;

        public MovieDetailsMovieInformationTabletView()
        {
            InitializeComponent();

            var ageRatingTapGestureRecognizer = new TapGestureRecognizer();
            ageRatingTapGestureRecognizer.Tapped += AgeRating_OnTapped;
            AgeRatingView.GestureRecognizers.Add(ageRatingTapGestureRecognizer);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The layout only reacts to width changes. Height-only allocations skip it.
            if (Math.Abs(_width - width) > double.Epsilon)
            {
                _width = width;

                // The width is stored before this check, so repeated non-positive widths do not
                // trigger again.
                if (width <= 0)
                    return;

                var views = new BindableObject[] { StartDateView, AgeRatingView, TechnologiesView, GradeView, ActorsView };

                // For example, a width of 800 gives a 0.5 relative basis, which fits two sections
                // per row. A width of 400 gives 1, which fits one section per row.
                if (_width >= MinTabletWidth)
                    SetBasis(views, new FlexBasis(.5f, true));
                else
                    SetBasis(views, new FlexBasis(1, true));

                this.InvalidateLayout();
            }
        }

        private void SetBasis(BindableObject[] bindableObjects, FlexBasis flexBasis)
        {
            foreach (var view in bindableObjects)
            {
                FlexLayout.SetBasis(view, flexBasis);
            }
        }

        private void AgeRating_OnTapped(object sender, EventArgs args)
        {
            var ageRatingPopup = new TextPopup
            {
                Title = StringResources.MovieDetails_AgeRatingHelp,
                HasSystemPadding = false
            };

            ageRatingPopup.PopupView.VerticalOptions = LayoutOptions.Start;
            // Placement is computed on SizeChanged because the popup heights are only known after
            // layout.
            ageRatingPopup.SizeChanged += (s, e) =>
            {
                var viewScreenCoordinates = Functions.GetScreenCoordinates(AgeRatingView);

                // The popup goes 5 units below the view, or 5 units above it if it would overflow.
                // For example, with the view's second coordinate at 500, view height 40, popup
                // view height 300, popup height 700 and no padding: 545 + 300 > 700, so the value
                // becomes 500 - 300 - 5 = 195.
                var calculatedValue = viewScreenCoordinates.Item2 + AgeRatingView.Height + 5;
                if (calculatedValue + ageRatingPopup.PopupView.Height > ageRatingPopup.Height - ageRatingPopup.SystemPadding.Bottom)
                    calculatedValue = viewScreenCoordinates.Item2 - ageRatingPopup.PopupView.Height - 5;

                ageRatingPopup.PopupView.TranslationY = calculatedValue;
            };

            PopupNavigation.Instance.PushAsync(ageRatingPopup);
        }
    }
}
