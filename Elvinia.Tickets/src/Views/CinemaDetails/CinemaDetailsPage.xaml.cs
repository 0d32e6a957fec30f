/*
 * Shows a cinema's details, its movie sessions and a map of its location. Each binding context
 * change subscribes to the view model's notifications, so the session list is rebuilt and the map
 * location refreshed when they change. The map gets a location only after its first size change
 * sets _isMapShown. After a rebuild, a one-shot focused movie id is consumed and the matching
 * session cell is scrolled into view. A tap toggles the details expander, whose collapsed height
 * follows the small details view, and a button opens the platform maps app.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.ViewModels.CinemaDetails;
using Elvinia.Tickets.Views.ViewCells;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.CinemaDetails
{
    public partial class CinemaDetailsPage : ContentPage
    {
        public CinemaDetailsViewModel ViewModel => (CinemaDetailsViewModel)BindingContext;

        public CinemaDetailsPage()
        {
            this.InitializeComponent();
            
            // A tap anywhere on the details content flips the expander between expanded and
            // collapsed.
            CinemaDetailsContentView.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => CinemaDetailsExpander.IsChecked = !CinemaDetailsExpander.IsChecked) });
            // The map's first size change marks it as laid out; until then UpdateCinemaLocation
            // assigns nothing.
            MapView.SizeChanged += (sender, args) =>
            {
                _isMapShown = true;
                UpdateCinemaLocation();
            };
        }

        /// <summary>
        /// Stays false until the map view reports a size, and is never reset once set.
        /// </summary>
        bool _isMapShown = false;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var viewModel = (CinemaDetailsViewModel)BindingContext;
            if (viewModel != null)
            {
                viewModel.PropertyChanged += (sender, args) =>
                {
                    if(args.PropertyName == nameof(viewModel.CinemaLocation))
                    {
                        UpdateCinemaLocation();
                    }
                };

                viewModel.Sessions.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == nameof(viewModel.Sessions.MovieSessions))
                    {
                        FillCinemaSessions();
                    }
                };

                // Fills the list and map from values already present, since the handlers above
                // only react to later changes.
                FillCinemaSessions();
                UpdateCinemaLocation();
            }

            // With no view model, the date picker's command is cleared to null.
            DatePicker.Command = viewModel?.FilterChangedCommand;
        }

        private async void FillCinemaSessions()
        {
            // The list is rebuilt from scratch, with one MovieSessionItemViewCell per session.
            CinemaSessionsList.Children.Clear();

            var sessions = ViewModel?.Sessions?.MovieSessions;
            if (sessions != null)
            {
                foreach (var session in sessions)
                {
                    var cell = new MovieSessionItemViewCell { BindingContext = session };
                    CinemaSessionsList.Children.Add(cell);
                }

                if(sessions.Count > 0)
                {
                    var focusedMovieId = ViewModel.FocusedMovieId;
                    // Cleared before the delay, so the id is used once and later rebuilds do not
                    // scroll again.
                    ViewModel.FocusedMovieId = null;

                    if (!string.IsNullOrEmpty(focusedMovieId))
                    {

                        // Waits 500 ms after the cells are added before searching them and
                        // scrolling.
                        await Task.Delay(500);
                        Xamarin.Forms.View itemToScrollTo = null;
                        
                        foreach (MovieSessionItemViewCell view in CinemaSessionsList.Children)
                        {
                            // Only cells whose model is a Movie with the same Id match, and the
                            // first match wins.
                            if (((MovieSessionItemViewModel)view.BindingContext).Model is Movie movieItem
                            && movieItem.Id == focusedMovieId)
                            {
                                itemToScrollTo = view;
                                break;
                            }
                        }

                        if (itemToScrollTo != null)
                        {
                            await scrollView.ScrollToAsync(itemToScrollTo, ScrollToPosition.Start, true);
                        }
                    }
                }
            }
        }

        private async void UpdateCinemaLocation()
        {
            if (_isMapShown)
            {
                // Each call waits one second and then reads the current CinemaLocation, so
                // overlapping calls all assign the latest value.
                await Task.Delay(1000);
                MapView.CurrentLocation = ViewModel?.CinemaLocation;
            }
        }

        private void OnCinemaDetailsSmallViewSizeChanged(object sender, EventArgs args)
        {
            var cinemaDetailsView = (View)sender;
            // Zero-height layouts are ignored, keeping the last positive height. Example: height
            // 120 with top and bottom margins of 8 gives a collapsed height of 136.
            if (cinemaDetailsView.Height > 0)
            {
                var collapsedHeight = cinemaDetailsView.Height + cinemaDetailsView.Margin.VerticalThickness;
                CinemaDetailsScrollView.HeightRequest = collapsedHeight;
                expanderAction.CollapsedHeight = collapsedHeight;
            }
        }

        private void cmdOpenMapsApp_Clicked(object sender, EventArgs e)
        {
            OpenMapsApp();
        }

        private async void OpenMapsApp()
        {
            if (ViewModel?.CinemaLocation?.Address != null)
            {
                // iOS gets a URL-encoded Apple Maps query, while other platforms get a geo: URI.
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    // Address and label are joined as "address,label" before encoding.
                    var q = HttpUtility.UrlEncode(ViewModel?.CinemaLocation.Address + "," + ViewModel?.CinemaLocation.Label);

                    await Launcher.TryOpenAsync(new Uri("http://maps.apple.com/?q=" + q));
                }
                else
                {
                    await Launcher.TryOpenAsync(new Uri("geo:0,0?q=" + ViewModel?.CinemaLocation.Address + "," + ViewModel?.CinemaLocation.Label));
                }
            }
        }
    }
}
