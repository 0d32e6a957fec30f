/*
 * Makes the age-rating element open a help text popup when tapped. Once the popup has its size, it
 * is placed just below the age rating, or above it when it would not fit below.
 */
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Views.Controls;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.MovieDetails
{
    public partial class MovieDetailsMovieInformationView : FlexLayout
    {
        public MovieDetailsMovieInformationView()
        {
            InitializeComponent();
            // The tap handler is attached after InitializeComponent, once the named AgeRatingView
            // exists.
            var tap = new TapGestureRecognizer();
            tap.Tapped += AgeRating_OnTapped;
            AgeRatingView.GestureRecognizers.Add(tap);
            AgeRatingView.IsVisible = true;
            AgeRatingSpacer.IsVisible = false;
        }

        void AgeRating_OnTapped(object sender, EventArgs args)
        {
            //Set up popup
            var ageRatingPopup = new TextPopup
            {
                Title = StringResources.MovieDetails_AgeRatingHelp,
                HasSystemPadding = false
            };
            // With Start alignment the popup view sits at the top, so TranslationY acts as its
            // distance from the top edge.
            ageRatingPopup.PopupView.VerticalOptions = LayoutOptions.Start;

            //Position popup after size is set
            ageRatingPopup.SizeChanged += (s, e) =>
            {
                var coordinate = Functions.GetScreenCoordinates(AgeRatingView);
                // Example: with the view at y 500 and height 40, a popup 200 high on a page 700
                // high gives 545, and 545 + 200 exceeds 700, so the popup moves above to 295.
                double topCoordinate = coordinate.Item2 + AgeRatingView.Height + 5;

                //If popup doesn't fit below, show it above
                if (topCoordinate + ageRatingPopup.PopupView.Height > ageRatingPopup.Height - ageRatingPopup.SystemPadding.Bottom)
                {
                    topCoordinate = coordinate.Item2 - ageRatingPopup.PopupView.Height - 5;
                }
                ageRatingPopup.PopupView.TranslationY = topCoordinate;
            };

            //Push popup
            PopupNavigation.Instance.PushAsync(ageRatingPopup);
        }
    }
}
