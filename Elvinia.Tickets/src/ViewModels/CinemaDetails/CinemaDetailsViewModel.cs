/*
 * Backs a cinema details page: it works out a cinema id from its navigation data, loads the cinema
 * record through the account service and republishes its fields, map pin, image list and social
 * links for binding. A date filter and a CinemaSessionsViewModel are registered as child view
 * models. The sessions child reads the same filter and hands its movie and session items the
 * purchase, share and movie-details commands defined here. Init must set _cinemaId, the filter's
 * cinema id and the child's id before the first load, because PerformRequest here and the child's
 * requests both use that id. Loading the cinema also starts the sessions load alongside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using BaseTools.XamarinForms;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using FreshMvvm;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Elvinia.Tickets.ViewModels.CinemaDetails
{
    public class CinemaDetailsViewModel : ItemViewModel<FavoriteCinema>
    {
        protected readonly IAccountService AccountService;
        protected readonly ISharingService SharingService;
        protected readonly CinemaFavoriteStatusTracker FavoritesTracker;

        /// <summary>
        /// Starts as an empty status object so bindings have something before Init asks the tracker
        /// for the real status.
        /// </summary>
        private CinemaFavoriteStatus _favoriteStatus = new CinemaFavoriteStatus();
        private Elvinia.Tickets.Data.Models.FavoriteCinema _cinema;
        private Pin _cinemaLocation;
        private List<SocialLinkItem> _socialLinkItems;
        private List<IMediaItemViewModel> _cinemaMediaItems;
        /// <summary>
        /// Kept apart from Cinema because the id is known from the navigation data before the
        /// record loads, for example when a push notification carries only the id; PerformRequest,
        /// the sessions child and movie navigation all use it.
        /// </summary>
        private string _cinemaId;

        public CinemaDetailsViewModel(
            IAccountService accountService,
            ISharingService sharingService,
            CinemaFavoriteStatusTracker favoritesTracker,
            IImageViewerService imageViewerService)
        {
            // The cinema record itself is not auto-refreshed; only the sessions child turns auto
            // refresh on.
            Settings.AutoLoading.CanAutoRefresh = false;
            AccountService = accountService;
            SharingService = sharingService;
            FavoritesTracker = favoritesTracker;

            // Filters must exist before Sessions is created, because the sessions constructor
            // copies owner.Filters and reads its selected date right away.
            Filters = new SimpleFiltersViewModel(
                accountService, false, true, false, false, false, App.SimpleFiltersViewModel);
            Filters.Dates.ShouldReloadDates = true;
            ChildrenViewModels.Add(Filters);

            FilterChangedCommand = new Command(OnFiltersChanged);

            // A session can be tapped only while its CanPurchaseTickets is true. On execution the
            // booking window is checked again with SessionHelper.CanBookSeats. If it has closed,
            // the user is alerted and the session list reloads so stale sessions update, and the
            // purchase page is not opened.
            PurchaseTicketsCommand = new ActionCommand<SessionItemViewModel>(
                async i =>
                {
                    if (!SessionHelper.CanBookSeats(i.Model))
                    {
                        await UserDialogs.Instance.AlertAsync(StringResources.PurchaseTimer_YouCannotBuyTicketsOnline);
                        await Sessions?.Reload();
                        return;
                    }

                    await CoreMethods.PushPageModel<PurchaseTicketsViewModel>(i.Model);
                },
                i => i?.CanPurchaseTickets == true);

            ViewMovieDetailsCommand =
                new ActionCommand<MovieSessionItemViewModel>(ViewMovieDetails);

            ShareSessionCommand =
                new ActionCommand<VisualElement>(ShareSession);

            // The viewer gets the tapped URL plus every image URL in CinemaMediaItems, in list
            // order with the main image first and the gallery after it, so it can page through all
            // of them.
            OpenImageCommand =
                new ActionCommand<ImageMediaItemViewModel>(
                    i => imageViewerService.OpenImageViewer(
                        this, i.Url, CinemaMediaItems.OfType<ImageMediaItemViewModel>().Select(j => j.Url).ToArray()));

            OpenPricelistCommand =
                new ActionCommand(OpenPricelist);

            OpenSocialLinkCommand =
                new ActionCommand<Uri>(Device.OpenUri);

            // Created last because its constructor reads Filters, and the items it builds bind to
            // the commands assigned above.
            Sessions = new CinemaSessionsViewModel(AccountService, this);
            ChildrenViewModels.Add(Sessions);
        }

        /// <summary>
        /// Assigned from OnDataChanged; when SetProperty reports a change, InitCinema re-raises
        /// every property derived from the record.
        /// </summary>
        protected Elvinia.Tickets.Data.Models.FavoriteCinema Cinema
        {
            get => _cinema;
            set
            {
                if (SetProperty(ref _cinema, value))
                {
                    InitCinema(value);
                }
            }
        }

        /// <summary>
        /// These properties read the base Cinema fields of the FavoriteCinema; a null Cinema gives
        /// null for each of these properties.
        /// </summary>
        public string Name => Cinema?.Name;

        /// <summary>
        /// Built from both address lines through Functions.ToCommaString, and null until a cinema
        /// is set.
        /// </summary>
        public string AddressLine =>
            Cinema == null
                ? null
                : Functions.ToCommaString(new[] { Cinema.Address1, Cinema.Address2 });

        public string PhoneNumber => Cinema?.PhoneNumber;

        public string Hint => Cinema?.Hint;

        public string WorkingHours => Cinema?.WorkingHours;

        public string PublicTransport => Cinema?.PublicTransport;

        public string ArrivalInfo => Cinema?.ArrivalInfo;

        public string ParkingInfo => Cinema?.ParkingInfo;

        public string AdditionalInfo => Cinema?.Description;

        public Pin CinemaLocation
        {
            get => _cinemaLocation;
            set => SetProperty(ref _cinemaLocation, value);
        }

        public List<SocialLinkItem> SocialLinkItems
        {
            get => _socialLinkItems;
            set => SetProperty(ref _socialLinkItems, value);
        }

        public List<IMediaItemViewModel> CinemaMediaItems
        {
            get => _cinemaMediaItems;
            set
            {
                // HasImageGallery is computed from this list, so it is re-announced only when the
                // list itself changes.
                if (SetProperty(ref _cinemaMediaItems, value))
                {
                    OnPropertyChanged(nameof(HasImageGallery));
                }
            }
        }

        /// <summary>
        /// Needs at least two items. A main image with no gallery gives a count of 1 and false,
        /// while a main image plus two gallery pictures gives 3 and true. A null list gives false,
        /// because a lifted comparison with null is false.
        /// </summary>
        public bool HasImageGallery => CinemaMediaItems?.Count > 1;

        public SimpleFiltersViewModel Filters { get; }

        public CinemaSessionsViewModel Sessions { get; }

        public CinemaFavoriteStatus FavoriteStatus
        {
            get => _favoriteStatus;
            private set => SetProperty(ref _favoriteStatus, value);
        }

        public string FocusedMovieId { get; set; }

        public ICommand FilterChangedCommand { get; }

        public ICommand PurchaseTicketsCommand { get; }

        public ICommand ViewMovieDetailsCommand { get; }

        public ICommand ShareSessionCommand { get; }

        public ICommand OpenImageCommand { get; }

        public ICommand OpenPricelistCommand { get; }

        public ICommand OpenSocialLinkCommand { get; }

        /// <summary>
        /// The sessions child ignores this call unless the selected date actually changed.
        /// </summary>
        private void OnFiltersChanged()
        {
            Sessions?.OnFilterParametersChanged();
        }

        #region IFreshNavigation

        /// <summary>
        /// Accepts three kinds of navigation data: a FavoriteCinema, a
        /// PushNotificationDetailsViewModel that supplies only the id, or CinemaDetailsParameters
        /// with an optional date, cinema, fallback id and movie id to focus. Any other value leaves
        /// _cinemaId as it was.
        /// </summary>
        public override void Init(object initData)
        {
            var cinema = initData as Elvinia.Tickets.Data.Models.FavoriteCinema;
            if (cinema == null)
            {
                if (initData is PushNotificationDetailsViewModel notification)
                {
                    _cinemaId = notification.Id;
                }
                else if (initData is CinemaDetailsParameters parameters)
                {
                    // The requested date is forced into the filter before the sessions child
                    // loads, so the first session request already uses it; only the date part is
                    // kept.
                    if (parameters.SelectedDate.HasValue)
                    {
                        DateTime date = parameters.SelectedDate.Value.Date;
                        Filters.Dates.ForceSetDate(date);
                    }
                    cinema = parameters.Cinema;
                    _cinemaId = cinema?.Id ?? parameters.CinemaId;
                    FocusedMovieId = parameters.MovieId;
                }
            }
            // A cinema object handed in directly fixes _cinemaId from its own Id and is given to
            // DataStatus as an already available result.
            if (cinema != null)
            {
                _cinemaId = cinema.Id;
                DataStatus.SetResult(cinema);
            }
            // Order matters: the filter and the sessions child must hold the id before
            // LoadIfEmpty, because the child's LoadData returns without a request while its
            // CinemaId is empty.
            FavoriteStatus = FavoritesTracker.GetFavoriteStatus(_cinemaId);
            Filters.FilterParameters.CinemaId = _cinemaId;
            Sessions.Init(_cinemaId);
            Sessions.LoadIfEmpty();
            base.Init(initData);
        }

        /// <summary>
        /// Only ReverseInitNavigationParameters with NeedReloadData set cause a session reload; any
        /// other returned data gets just the base handling.
        /// </summary>
        public override async void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
            if (returnedData is ReverseInitNavigationParameters parameters)
            {
                if (parameters.NeedReloadData)
                {
                    await Sessions?.Reload();
                }
            }
        }

        #endregion

        #region IViewModel

        /// <summary>
        /// Starts the cinema request first, then the sessions load, and only then awaits the cinema
        /// task, so the two requests run side by side instead of one after the other. LoadIfEmpty
        /// itself skips the child when it is inactive or already loaded.
        /// </summary>
        protected override async Task LoadData(TimeSpan minRequestDuration, bool isRefreshForced)
        {
            var loadTask = base.LoadData(minRequestDuration, isRefreshForced);
            Sessions.LoadIfEmpty();
            await loadTask;
        }

        /// <summary>
        /// Fetches by _cinemaId alone, so it depends on Init having set that id.
        /// </summary>
        public override async Task<Elvinia.Tickets.Data.Models.FavoriteCinema> PerformRequest(RequestSettings request)
        {
            return await AccountService.GetCinema(_cinemaId);
        }

        /// <summary>
        /// A null result keeps the previously shown cinema instead of clearing its fields.
        /// </summary>
        protected override void OnDataChanged()
        {
            base.OnDataChanged();
            if (Data != null)
            {
                Cinema = Data;
            }
        }

        #endregion

        /// <summary>
        /// Takes the base Cinema type. Every text property reads Cinema, so all of them are
        /// re-raised together whenever a new record arrives.
        /// </summary>
        private void InitCinema(Elvinia.Tickets.Data.Models.Cinema cinema)
        {
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(AddressLine));
            OnPropertyChanged(nameof(PhoneNumber));
            OnPropertyChanged(nameof(Hint));
            OnPropertyChanged(nameof(WorkingHours));
            OnPropertyChanged(nameof(PublicTransport));
            OnPropertyChanged(nameof(ArrivalInfo));
            OnPropertyChanged(nameof(ParkingInfo));
            OnPropertyChanged(nameof(AdditionalInfo));

            // Without a location the previous pin is left as it was.
            if (cinema?.GeoLocation != null)
            {
                CinemaLocation = new Pin()
                {
                    Type = PinType.Place,
                    Label = Name,
                    Address = AddressLine,
                    Position = new Position(cinema.GeoLocation.Latitude, cinema.GeoLocation.Longitude),
                };
            }

            // The main Image, when present, comes first, followed by the Gallery entries.
            var cinemaImages = new List<IMediaItemViewModel>();
            if (!string.IsNullOrEmpty(cinema?.Image))
            {
                cinemaImages.Add(new ImageMediaItemViewModel(cinema.Image) {Command = OpenImageCommand});
            }

            if (cinema?.Gallery?.Count > 0)
            {
                var galleryMedia = cinema.Gallery.Select(i => new ImageMediaItemViewModel(i) { Command = OpenImageCommand }).ToList();
                cinemaImages.AddRange(galleryMedia);
            }

            // Always replaced with a new list, even an empty one, so HasImageGallery is
            // re-evaluated.
            CinemaMediaItems = cinemaImages;

            // Links with an Unknown type or an empty URL are dropped; a null SocialLinks
            // collection gives a null list, not an empty one.
            SocialLinkItems = cinema?.SocialLinks?
                .Where(it => it.SocialLinkType != SocialLinkType.Unknown && !string.IsNullOrEmpty(it.Url))
                .Select(it => new SocialLinkItem(it))
                .ToList();

            // Logged each time the Cinema setter reports a change to a non-null record, so a
            // reload that yields a different record logs again.
            if (cinema != null)
            {
                AnalyticsService.FirebaseAnalytics.LogCertainCinemaDetailsOpenedEvent(cinema.Name);
            }
        }

        /// <summary>
        /// Passes a Movie carrying only its two ids, the filter's selected date without time, and
        /// this cinema as the top cinema, falling back to _cinemaId while the record has not
        /// loaded.
        /// </summary>
        private async Task ViewMovieDetails(MovieSessionItemViewModel movie)
        {
            var parameters = new MovieDetailsParameters()
            {
                Movie = new Movie
                {
                    Id = movie.Model.Id,
                    CorporateFilmId = movie.Model.CorporateFilmId,
                },
                SelectedDate = Filters.Dates.SelectedDate?.Date,
                TopCinemaId = Cinema?.Id ?? _cinemaId,
            };

            await CoreMethods.PushPageModel<MovieDetailsViewModel>(parameters);
        }

        /// <summary>
        /// The share button's BindingContext is the movie item it sits in. The message combines
        /// that movie's title, id and sessions with this cinema's name and id, and the button is
        /// passed as the visual anchor for the share UI. The whole action runs inside
        /// ExecuteActionSafe.
        /// </summary>
        private Task ShareSession(VisualElement shareButton)
            => ExecuteActionSafe(async () =>
            {
                var movieSessions = (MovieSessionItemViewModel) shareButton.BindingContext;
                var message = Elvinia.Tickets.Helpers.SharingHelper.BuildSessionMessage(
                    movieSessions.MovieTitle, Cinema.Name, movieSessions.Model.Id,
                    Cinema.Id, movieSessions.Sessions);

                var options = new SharingOptions
                {
                    VisualAnchor = new VisualAnchor(shareButton),
                };

                await SharingService.Share(message, options);
            });

        /// <summary>
        /// Opens a fixed pricing page in the system browser for each cinema id listed below; an id
        /// that matches no case does nothing.
        /// </summary>
        private async Task OpenPricelist()
        {
            switch (Cinema.Id)
            {
                case "1103":
                    await Browser.OpenAsync(new Uri("https://www.cinema-hr.example/center/city-center-one-split/#pricing"));
                    break;

                case "1104":
                    await Browser.OpenAsync(new Uri("https://www.cinema-hr.example/center/city-center-one-east/#pricing"));
                    break;

                case "1131":
                    await Browser.OpenAsync(new Uri("https://www.cinema-si.example/kinematografi/celje/#pricing"));
                    break;

                case "1132":
                    await Browser.OpenAsync(new Uri("https://www.cinema-si.example/kinematografi/koper/#pricing"));
                    break;

                case "1133":
                    await Browser.OpenAsync(new Uri("https://www.cinema-si.example/kinematografi/kranj/#pricing"));
                    break;

                case "1134":
                    await Browser.OpenAsync(new Uri("https://www.cinema-si.example/kinematografi/maribor/#pricing"));
                    break;

                case "1135":
                    await Browser.OpenAsync(new Uri("https://www.cinema-si.example/kinematografi/novo-mesto/#pricing"));
                    break;

                case "1136":
                    await Browser.OpenAsync(new Uri("https://www.cinema-si.example/kinematografi/murska-sobota/#pricing"));
                    break;

                case "1137":
                    await Browser.OpenAsync(new Uri("https://www.cinema-si.example/kinematografi/ljubljana-rudnik/#pricing"));
                    break;

                case "1111":
                    await Browser.OpenAsync(new Uri("https://www.cinema-rs.example/center/4d-delta-city/#pricing"));
                    break;

                case "1112":
                    await Browser.OpenAsync(new Uri("https://www.cinema-rs.example/center/big-kragujevac/#pricing"));
                    break;

                case "1113":
                    await Browser.OpenAsync(new Uri("https://www.cinema-rs.example/center/usce-shopping-center/#pricing"));
                    break;

                case "1114":
                    await Browser.OpenAsync(new Uri("https://www.cinema-rs.example/center/nis/#pricing"));
                    break;

                case "1115":
                    await Browser.OpenAsync(new Uri("https://www.cinema-rs.example/center/big-beograd/#pricing"));
                    break;

                case "1116":
                    await Browser.OpenAsync(new Uri("https://www.cinema-rs.example/center/promenada/#pricing"));
                    break;

                case "1118":
                    await Browser.OpenAsync(new Uri("https://www.cinema-rs.example/center/beo-shopping-center/#pricing"));
                    break;

                case "1119":
                    await Browser.OpenAsync(new Uri("https://www.cinema-rs.example/center/galerija-belgrade/#pricing"));
                    break;

                case "1171":
                    await Browser.OpenAsync(new Uri("https://www.cinema-ks.example/center/prishtina/#pricing"));
                    break;

                case "1172":
                    await Browser.OpenAsync(new Uri("https://www.cinema-ks.example/center/prizren/#pricing"));
                    break;

                case "1151":
                    await Browser.OpenAsync(new Uri("https://www.cinema-al.example/center/teg/#pricing"));
                    break;

                case "1152":
                    await Browser.OpenAsync(new Uri("https://www.cinema-al.example/center/qtu/#pricing"));
                    break;

                case "1161":
                    await Browser.OpenAsync(new Uri("https://www.cinema-gr.example/center/one-salonica/#pricing"));
                    break;

                case "1141":
                    await Browser.OpenAsync(new Uri("https://www.cinema-mk.example/kino/#pricing"));
                    break;

                case "1121":
                    await Browser.OpenAsync(new Uri("https://www.cinema-me.example/mobile/bioskop/#pricing"));
                    break;
            }
        }
    }
}
