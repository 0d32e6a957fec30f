/*
 * Code-behind for a tablet cinema details page that rebuilds a stack of session cells from the
 * bound view model and keeps a map showing the cinema's location. When the binding context
 * changes, it subscribes to location and session changes, then fills the sessions and updates the
 * map. Map updates take effect only after the map's first size change has set a flag. After a
 * refill, the page may scroll once to a focused movie, and a button opens the platform maps app
 * for the cinema.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.ViewModels.CinemaDetails;
using Elvinia.Tickets.Views.Controls;
using Elvinia.Tickets.Views.ViewCells;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.CinemaDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CinemaDetailsTabletPage
	{
        /// <summary>
        /// Set by the map's first SizeChanged and never cleared; until then UpdateCinemaLocation
        /// does nothing.
        /// </summary>
        private bool _isMapShown;
        
		public CinemaDetailsViewModel ViewModel => (CinemaDetailsViewModel) BindingContext;

        public CinemaDetailsTabletPage ()
        {
            InitializeComponent();
            MapView.SizeChanged += (sender, args) =>
            {
                _isMapShown = true;
                UpdateCinemaLocation();
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var viewModel = (CinemaDetailsViewModel)BindingContext;

            if (viewModel != null)
            {
                // Only CinemaLocation and MovieSessions notifications trigger work; other property
                // changes are ignored.
                viewModel.PropertyChanged +=
                    (sender, args) => { if (args.PropertyName == nameof(viewModel.CinemaLocation)) UpdateCinemaLocation(); };

                viewModel.Sessions.PropertyChanged += (sender, args) =>
                    { if (args.PropertyName == nameof(viewModel.Sessions.MovieSessions)) FillCinemaSessions(); };

                FillCinemaSessions();
                UpdateCinemaLocation();
            }

            // A null binding context leaves the date picker with a null command.
            DatePicker.Command = viewModel?.FilterChangedCommand;
		}

        private async void FillCinemaSessions()
        {
            // Clearing first means each call rebuilds the whole list, so three sessions always
            // yield exactly three cells.
            CinemaSessionsList.Children.Clear();

            var items = ViewModel?.Sessions?.MovieSessions;
            if (items != null)
            {
                foreach (object item in items)
                {
                    var sessionItemView = new MovieSessionItemViewCell { BindingContext = item };
                    CinemaSessionsList.Children.Add(sessionItemView);
                }

                if (items.Count > 0)
                {
                    var focusedMovieId = ViewModel.FocusedMovieId;
                    // Focus is cleared before the delay, so one focus request scrolls at most once
                    // even if sessions are refilled later.
                    ViewModel.FocusedMovieId = null;

                    if (!string.IsNullOrEmpty(focusedMovieId))
                    {
                        // Searching and scrolling happen 500 ms after the cells were added.
                        await Task.Delay(500);

                        View sessionView = null;
                        foreach (MovieSessionItemViewCell itemView in CinemaSessionsList.Children)
                        {
                            // Assumes every child of CinemaSessionsList is a
                            // MovieSessionItemViewCell bound to a MovieSessionItemViewModel; items
                            // whose Model is not a Movie are skipped, and any other child or view
                            // model type throws an InvalidCastException here.
                            if ((((MovieSessionItemViewModel)itemView.BindingContext).Model as Movie)?.Id == focusedMovieId)
                            {
                                sessionView = itemView;
                                break;
                            }
                        }

                        if (sessionView != null)
                        {
                            // Brings the first cell whose movie Id matches to the top of the
                            // scroll view; with no match there is no scroll.
                            await scrollView.ScrollToAsync(sessionView, ScrollToPosition.Start, true);
                        }
                    }
                }
            }
		}

        private async void UpdateCinemaLocation()
        {
            if (_isMapShown)
            {
                // Each call sets the location after its own 1000 ms wait, so rapid calls each
                // apply the value current at that moment.
                await Task.Delay(1000);
                MapView.CurrentLocation = ViewModel?.CinemaLocation;
            }
        }

        void cmdOpenMapsApp_Clicked(object sender, EventArgs e)
        {
            OpenMapsApp();
        }

        void OpenMapsApp()
        {
            if (ViewModel?.CinemaLocation == null)
                return;
            // iOS gets an Apple Maps web link with "Address,Label" URL-encoded; other platforms
            // get a geo: URI with the same pair unencoded.
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                var encoded = HttpUtility.UrlEncode(ViewModel?.CinemaLocation.Address + "," + ViewModel?.CinemaLocation.Label);
                Device.OpenUri(new Uri("http://maps.apple.com/?q=" + encoded));
            }
            else
            {
                Device.OpenUri(new Uri("geo:0,0?q=" + ViewModel?.CinemaLocation.Address + "," +
                                       ViewModel?.CinemaLocation.Label));
            }
        }
    }
}
