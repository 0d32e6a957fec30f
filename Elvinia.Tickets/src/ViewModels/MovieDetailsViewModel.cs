/*
 * Loads one movie's details and presents its trailers, gallery images, text fields, favourites
 * status and a sessions list, with a tab for showtimes and one for details. Init picks event or
 * movie sessions from the navigation data, resolves the movie, then sets up either the advanced
 * search filters or the simple date filters, and finally starts the sessions. Movie data flows
 * through GetMovieDetails, which sets MovieId, then LoadDataIfRequired, then PerformRequest.
 * OnDataChanged copies Data into MovieDetails, whose setter runs InitMovie to rebuild the media
 * list and raise every derived property. MovieId must be set before a load, because PerformRequest
 * reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.ViewModels.Search;
using FreshMvvm;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels
{
    /// <summary>
    /// Besides showing details, the class implements the push-notification contract, so a
    /// notification id can open this page through GetPushNotificationEntity.
    /// </summary>
    public class MovieDetailsViewModel : ItemViewModel<MovieDetails>, IPushNotificationDetailsViewModel<MovieDetails>
    {
        protected readonly IAccountService AccountService;
        protected readonly IVideoPlayerService VideoPlayerService;
        protected readonly ISharingService SharingService;
        protected readonly IElviniaApiService ApiService;
        protected internal readonly CinemaFavoriteStatusTracker CinemaFavoritesTracker;

        /// <summary>
        /// Holds the carousel contents built by InitMovie: the main trailer item first, then the
        /// remaining trailers, then gallery images.
        /// </summary>
        private List<IMediaItemViewModel> _movieMediaItems;
        /// <summary>
        /// Setting this does not raise a change for CurrentMediaItem, which reads the field afresh
        /// each time it is read.
        /// </summary>
        private int _currentMovieMediaItemIndex;
        private List<ImageMediaItemViewModel> _movieGalleryItems;
        private int _selectedTabIndex;
        private bool _isInAdvancedSearchMode;
        private bool _isEventMode;
        private ItemFavoritesStatus _favoritesStatus;
        private MovieDetails _movieDetails;

        #region Properties

        public bool IsAgeRatingImageVisible => false;
        public bool IsAgeRatingTextVisible => false;

        public List<IMediaItemViewModel> MovieMediaItems
        {
            get => _movieMediaItems;
            set
            {
                // MovieMainTrailerItem is derived from this list, so its change is raised only
                // when a different list is assigned.
                if (SetProperty(ref _movieMediaItems, value))
                {
                    OnPropertyChanged(nameof(MovieMainTrailerItem));
                }
            }
        }

        public int CurrentMovieMediaItemIndex
        {
            get => _currentMovieMediaItemIndex;
            set => SetProperty(ref _currentMovieMediaItemIndex, value);
        }

        public IMediaItemViewModel CurrentMediaItem
        {
            get
            {
                // Gives null when no list is set or the index is outside it; for example, index 3
                // in a three-item list yields null.
                if (MovieMediaItems != null && _currentMovieMediaItemIndex >= 0 && _currentMovieMediaItemIndex < MovieMediaItems.Count)
                {
                    return MovieMediaItems[_currentMovieMediaItemIndex];
                }

                return null;
            }
        }

        /// <summary>
        /// The lifted comparison on a null Count gives false, so a missing movie or trailer list
        /// reads as no trailers.
        /// </summary>
        public bool HasTrailers => MovieDetails?.Trailers?.Count > 0;

        public List<ImageMediaItemViewModel> MovieGalleryItems
        {
            get => _movieGalleryItems;
            set => SetProperty(ref _movieGalleryItems, value);
        }

        /// <summary>
        /// InitMovie always places one main-trailer item at position 0, so this finds it whenever a
        /// list has been built.
        /// </summary>
        public MovieMainTrailerItemViewModel MovieMainTrailerItem => MovieMediaItems?.OfType<MovieMainTrailerItemViewModel>().FirstOrDefault();

        public List<TabItemViewModel<MovieDetailsTab>> TabItems { get; }

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // The old index is captured before SetProperty so that tab can be cleared. Both
                // indexes are range-checked, so -1 simply skips a step. Going from 0 to 1 clears
                // tab 0 and marks tab 1. Setting the same value clears that tab and then marks it
                // again, so it ends selected.
                int previousIndex = _selectedTabIndex;
                int newIndex = value;

                SetProperty(ref _selectedTabIndex, value);
                if (previousIndex > -1 && previousIndex < TabItems.Count)
                {
                    TabItems[previousIndex].IsSelected = false;
                }

                if (newIndex > -1 && newIndex < TabItems.Count)
                {
                    TabItems[newIndex].IsSelected = true;
                }
            }
        }

        public bool IsInAdvancedSearchMode
        {
            get => _isInAdvancedSearchMode;
            private set
            {
                // IsGroupedByDay depends on this flag, so bindings to it are refreshed too.
                if (SetProperty(ref _isInAdvancedSearchMode, value))
                {
                    OnPropertyChanged(nameof(IsGroupedByDay));
                }
            }
        }

        public bool IsEventMode
        {
            get => _isEventMode;

            private set
            {
                // Like IsInAdvancedSearchMode, this flag feeds IsGroupedByDay.
                if (SetProperty(ref _isEventMode, value))
                {
                    OnPropertyChanged(nameof(IsGroupedByDay));
                }
            }
        }

        /// <summary>
        /// While this is true, OnFiltersChanged stops forwarding simple filter changes to Sessions.
        /// </summary>
        public bool IsGroupedByDay => IsInAdvancedSearchMode || IsEventMode;

        public ItemFavoritesStatus FavoritesStatus
        {
            get => _favoritesStatus;
            private set
            {
                // Tracking starts only when the status object actually changes. OnNavigatedToView
                // registers the current status again when the page reappears.
                if (SetProperty(ref _favoritesStatus, value))
                {
                    FavoritesTracker.TrackFavoriteStatus(this, value);
                }
            }
        }

        public FavoritesStatusTrackerViewModel FavoritesTracker { get; }

        public string MovieId { get; set; }

        public string LinkedEventId { get; set; }

        public string LinkedEventTitle { get; set; }

        protected MovieDetails MovieDetails
        {
            get => _movieDetails;
            set
            {
                // InitMovie runs only when a different reference is assigned, so assigning the
                // same object does not rebuild the media items.
                if (SetProperty(ref _movieDetails, value))
                {
                    InitMovie(value);
                }
            }
        }

        public bool HasData => MovieDetails != null;

        public double Rating => MovieDetails?.RatingAverageScore ?? 0;

        public int RatingCount => MovieDetails?.RatingCount ?? 0;

        /// <summary>
        /// The short and long descriptions are joined with a blank line between them. The outer
        /// Trim drops that separator when one part is missing, and gives an empty string when both
        /// are null.
        /// </summary>
        public string Details => (MovieDetails?.ShortDescription?.Trim() + Environment.NewLine + Environment.NewLine + MovieDetails?.Description?.Trim()).Trim();

        public string MovieTitle => MovieDetails?.Title;

        public string MovieTitleOriginal => MovieDetails?.TitleOriginal;

        /// <summary>
        /// MinValue stands in when no details are loaded yet.
        /// </summary>
        public DateTime StartDate => MovieDetails?.StartDate.DateTime ?? DateTime.MinValue;

        public string AgeRating => MovieDetails?.RatingDescription;

        /// <summary>
        /// Technologies is a nested collection, so it is flattened before being joined with commas.
        /// </summary>
        public string Technologies => MovieDetails?.Technologies?.SelectMany(i => i).ToCommaString();

        public string Grade => MovieDetails?.RatingGetmesh;

        public string Actors => MovieDetails?.Actors.ToCommaString();

        public SimpleFiltersViewModel Filters { get; }

        public SearchFiltersViewModel SearchFilters { get; }

        public ISessionsViewModel Sessions { get; private set; }

        #endregion

        #region Commands

        public ICommand FilterChangedCommand { get; }
        public ICommand PlayTrailerCommand { get; }
        public ICommand OpenImageCommand { get; }
        public ICommand PurchaseTicketsCommand { get; }
        public ICommand ShareSessionCommand { get; }
        public ICommand ShareTrailerCommand { get; }

        #endregion

        #region Con-/Destruction

        public MovieDetailsViewModel(
            IAccountService accountService,
            IVideoPlayerService videoPlayerService,
            IImageViewerService imageViewerService,
            FavoritesStatusTrackerViewModel favoritesTracker,
            CinemaFavoriteStatusTracker cinemaFavoritesTracker,
            IElviniaApiService apiService,
            ISharingService sharingService)
        {
            // Automatic initial loading and auto-refresh are turned off. Loading starts when
            // GetMovieDetails calls LoadDataIfRequired.
            Settings.AutoLoading.CanLoadInitially = false;
            Settings.AutoLoading.CanAutoRefresh = false;

            CinemaFavoritesTracker = cinemaFavoritesTracker;
            ApiService = apiService;
            AccountService = accountService;
            VideoPlayerService = videoPlayerService;
            FavoritesTracker = favoritesTracker;
            SharingService = sharingService;
            // The favourites tracker joins ChildrenViewModels here; Filters is added at the end of
            // the constructor, and Sessions is added in Init.
            ChildrenViewModels.Add(favoritesTracker);


            // Filter
            Filters = new SimpleFiltersViewModel(accountService, true, true, false, false, false, App.SimpleFiltersViewModel);
            // Dates are queued here and queued again in Init, after the movie id is set on the
            // filter parameters.
            Filters.EnqueueUpdateDates();
            SearchFilters = new SearchFiltersViewModel(accountService, apiService);

            FilterChangedCommand = new Command(OnFiltersChanged);

            // Commands
            PlayTrailerCommand = new ActionCommand<MovieTrailerItemViewModel>(
                i => { VideoPlayerService.Play(i.TrailerUrl, true, true); LogCurrentScreen(null, i.GetType().Name); },
                i => !string.IsNullOrEmpty(i.TrailerUrl));
            // Opens the viewer on the tapped image and passes every gallery URL so the user can
            // browse through them. Only gallery items carry this command.
            OpenImageCommand = new ActionCommand<ImageMediaItemViewModel>(i => imageViewerService.OpenImageViewer(this, i.Url, MovieGalleryItems.Select(j => j.Url).ToArray()));
            // When seats can no longer be booked, it shows an alert and reloads the sessions so
            // the list is refreshed. Otherwise it pushes the purchase page with the session model.
            // The command is disabled for a null item or when CanPurchaseTickets is not true.
            PurchaseTicketsCommand = new ActionCommand<SessionItemViewModel>(async i =>
            {
                if (!SessionHelper.CanBookSeats(i.Model))
                {
                    await UserDialogs.Instance.AlertAsync(StringResources.PurchaseTimer_YouCannotBuyTicketsOnline);
                    await Sessions?.Reload();

                    return;
                }

                await CoreMethods.PushPageModel<PurchaseTicketsViewModel>(i.Model);
            }, i => i?.CanPurchaseTickets == true);
            ShareSessionCommand = new ActionCommand<VisualElement>(ShareSession);
            ShareTrailerCommand = new ActionCommand<object>(ShareTrailer);

            // TabItems
            TabItems = new List<TabItemViewModel<MovieDetailsTab>>
            {
                new TabItemViewModel<MovieDetailsTab>(MovieDetailsTab.ShowTimes, StringResources.ShowTimes),
                new TabItemViewModel<MovieDetailsTab>(MovieDetailsTab.MovieDetails, StringResources.MovieDetails)
            };

            // Children ViewModels
            ChildrenViewModels.Add(Filters);
        }
        #endregion

        /// <summary>
        /// In grouped-by-day mode, simple filter changes are not passed to Sessions.
        /// </summary>
        private async void OnFiltersChanged()
        {
            if (IsGroupedByDay)
            {
                return;
            }

            Sessions?.OnSimpleFiltersChanged();
        }

        public override async void Init(object initData)
        {
            base.Init(initData);

            if (initData is MovieDetailsParameters movieDetailParameters)
            {
                LinkedEventId = movieDetailParameters.EventId;
                LinkedEventTitle = movieDetailParameters.EventTitle;
                // The compound OR only ever turns event mode on, so a later Init without an event
                // id leaves it set.
                IsEventMode |= !string.IsNullOrEmpty(LinkedEventId);
            }

            // The sessions type is chosen before the movie is resolved, because the event id comes
            // from the parameters alone.
            if (IsEventMode)
            {
                Sessions = new EventSessionsViewModel(ApiService, this);
            }
            else
            {
                Sessions = new MovieSessionsViewModel(AccountService, this);
            }
            ChildrenViewModels.Add(Sessions as ViewModelBase);

            MovieDetailsParameters parameters;

            // Four initData shapes are handled. A push notification and a plain string id both
            // fetch the movie first. MovieDetailsParameters are used as given. Any other value is
            // cast to MovieDetails, and the cast throws for an unrelated type. Only the
            // MovieDetailsParameters branch can carry AdvancedSearchFilters; the other branches
            // build fresh parameters without them.
            if (initData is PushNotificationDetailsViewModel pushNotificationDetails)
            {
                var movieDetails = await GetPushNotificationEntity(pushNotificationDetails);
                parameters = new MovieDetailsParameters
                {
                    Movie = new Movie
                    {
                        Id = movieDetails?.Id,
                        CorporateFilmId = movieDetails?.CorporateFilmId
                    }
                };
            }
            else if (initData is MovieDetailsParameters movieParams)
            {
                // A date passed by the caller is forced into the filters before they reload.
                if (movieParams.SelectedDate.HasValue)
                {
                    Filters.Dates.ForceSetDate(movieParams.SelectedDate.Value);
                }

                parameters = movieParams;
                GetMovieDetails(movieParams.Movie.Id);
            }
            else if (initData is string movieDetailsId)
            {
                var movieDetails = await GetMovieDetails(movieDetailsId);
                parameters = new MovieDetailsParameters
                {
                    Movie = new Movie
                    {
                        Id = movieDetails?.Id,
                        CorporateFilmId = movieDetails?.CorporateFilmId
                    }
                };
            }
            else
            {
                MovieDetails details = (MovieDetails)initData;
                parameters = new MovieDetailsParameters
                {
                    Movie = new Movie
                    {
                        Id = details?.Id,
                        CorporateFilmId = details?.CorporateFilmId
                    }
                };
            }

            // Advanced mode filters by CorporateFilmId rather than Id. SearchFilters is registered
            // as a child, initialised with the same data, and given CoreMethods so it can
            // navigate.
            if (parameters.AdvancedSearchFilters != null)
            {
                IsInAdvancedSearchMode = true;

                SearchFilters.MovieId = parameters.Movie.CorporateFilmId;
                SearchFilters.ApplyParameters(parameters.AdvancedSearchFilters);

                ChildrenViewModels.Add(SearchFilters);
                SearchFilters.Init(initData);
                SearchFilters.CoreMethods = CoreMethods;
            }
            else
            {
                // In simple mode the filter parameters also use CorporateFilmId, and the dates are
                // re-queued so they match this movie.
                Filters.FilterParameters.MovieId = parameters.Movie.CorporateFilmId;
                Filters.EnqueueUpdateDates();

                // Needed to immediately start loading when navigating right away
                if (IsViewModelActive)
                {
                    Filters.StartReloading();
                }
            }

            // The favourites setter starts tracking, because the new status object always differs
            // from the previous one.
            FavoritesStatus = new ItemFavoritesStatus(parameters.Movie, AccountService);
            // Sessions receive the same parameters, then load only if they have nothing yet.
            Sessions.Init(parameters);
            Sessions.LoadIfEmpty();
        }

        /// <summary>
        /// Sessions are reloaded only when the returning page set NeedReloadData.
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

        /// <summary>
        /// Uses the same load path as a string id: it sets MovieId from the notification's Id and
        /// loads.
        /// </summary>
        public Task<MovieDetails> GetPushNotificationEntity(PushNotificationDetailsViewModel pushNotificationDetailsViewModel)
        {
            return GetMovieDetails(pushNotificationDetailsViewModel.Id);
        }

        /// <summary>
        /// Favourites tracking follows page visibility. It resumes here and is cancelled in
        /// OnNavigatedFromView.
        /// </summary>
        protected override void OnNavigatedToView()
        {
            base.OnNavigatedToView();

            FavoritesTracker.TrackFavoriteStatus(this, FavoritesStatus);
        }

        protected override void OnNavigatedFromView()
        {
            base.OnNavigatedFromView();

            FavoritesTracker.CancelTrackingFavoriteStatus(this);
        }

        /// <summary>
        /// Always adds one main-trailer item at position 0, even when the movie has no trailers,
        /// carrying the poster, title, genres and duration. The remaining trailers follow, then
        /// gallery images. For example, three trailers and two images give 1 + 2 + 2 = 5 items.
        /// Afterwards it raises a change for each property that reads MovieDetails, all inside a
        /// busy state.
        /// </summary>
        async void InitMovie(MovieDetails movieDetails)
        {
            UpdateBusyState(true);

            var mediaItems = new List<IMediaItemViewModel>();
            mediaItems.Add(new MovieMainTrailerItemViewModel(movieDetails?.Trailers?.FirstOrDefault())
            {
                PosterUrl = movieDetails?.PosterImage,
                MovieTitle = movieDetails?.Title,
                Genres = movieDetails?.Genres.ToCommaString(),
                Duration = movieDetails?.RunTime.ToDurationString(),
                Command = PlayTrailerCommand
            });
            if (movieDetails?.Trailers?.Count > 1)
            {
                mediaItems.AddRange(movieDetails.Trailers.Skip(1).Select(i => new MovieTrailerItemViewModel(i) { Command = PlayTrailerCommand }));
            }
            if (movieDetails?.Gallery?.Count > 0)
            {
                var movieGalleryItems = movieDetails.Gallery.Select(i => new ImageMediaItemViewModel(i) { Command = OpenImageCommand }).ToList();
                mediaItems.AddRange(movieGalleryItems);
                // The same gallery list feeds both the carousel and OpenImageCommand's URL array.
                MovieGalleryItems = movieGalleryItems;
            }
            else
            {
                MovieGalleryItems = null;
            }

            MovieMediaItems = mediaItems;

            OnPropertyChanged(nameof(Rating));
            OnPropertyChanged(nameof(RatingCount));
            OnPropertyChanged(nameof(Details));
            OnPropertyChanged(nameof(MovieTitle));
            OnPropertyChanged(nameof(MovieTitleOriginal));
            OnPropertyChanged(nameof(StartDate));
            OnPropertyChanged(nameof(AgeRating));
            OnPropertyChanged(nameof(IsAgeRatingImageVisible));
            OnPropertyChanged(nameof(IsAgeRatingTextVisible));
            OnPropertyChanged(nameof(Technologies));
            OnPropertyChanged(nameof(Grade));
            OnPropertyChanged(nameof(Actors));
            OnPropertyChanged(nameof(HasTrailers));

            UpdateBusyState(false);
        }

        /// <summary>
        /// Reads MovieId, so the id must be set first, as GetMovieDetails does.
        /// </summary>
        public override async Task<MovieDetails> PerformRequest(RequestSettings request)
        {
            return await AccountService.GetMovie(MovieId);
        }

        /// <summary>
        /// Copying the loaded Data into MovieDetails triggers InitMovie through its setter.
        /// </summary>
        protected override void OnDataChanged()
        {
            base.OnDataChanged();

            MovieDetails = Data;
            OnPropertyChanged(nameof(HasData));
        }

        /// <summary>
        /// Returns whatever Data holds once LoadDataIfRequired finishes.
        /// </summary>
        async Task<MovieDetails> GetMovieDetails(string id)
        {
            MovieId = id;

            await LoadDataIfRequired();

            return Data;
        }

        /// <summary>
        /// The base load starts without being awaited, so the sessions can begin loading alongside
        /// it. The base task is awaited afterwards.
        /// </summary>
        protected override async Task LoadData(TimeSpan minRequestDuration, bool isRefreshForced)
        {
            var loadTask = base.LoadData(minRequestDuration, isRefreshForced);

            Sessions?.LoadIfEmpty();

            await loadTask;
        }

        /// <summary>
        /// Back first tries to restore the sessions' all-day mode. If that succeeds, the back
        /// action is consumed and no navigation happens.
        /// </summary>
        public override void GoBack(bool isModal = false)
        {
            if (Sessions != null && Sessions.TryRestoreAllDayMode())
            {
                return;
            }

            base.GoBack(isModal);
        }

        /// <summary>
        /// The button's BindingContext is cast to CinemaSessionItemViewModel. In event mode the
        /// message uses the linked event's title and id; otherwise it uses the movie's title and id
        /// plus the cinema id. The share sheet is anchored to the button, and the whole action runs
        /// through ExecuteActionSafe.
        /// </summary>
        async Task ShareSession(VisualElement shareButton)
        {
            await ExecuteActionSafe(async () =>
            {
                var cinemaSessionItem = (CinemaSessionItemViewModel)shareButton.BindingContext;

                string sharingMessage;

                if (IsEventMode)
                {
                    sharingMessage = SharingHelper.BuildEventSessionMessage(LinkedEventTitle, cinemaSessionItem.Name, LinkedEventId, cinemaSessionItem.Sessions);
                }
                else
                {
                    sharingMessage = SharingHelper.BuildSessionMessage(MovieTitle, cinemaSessionItem.Name, MovieDetails.Id, cinemaSessionItem.CinemaId, cinemaSessionItem.Sessions);
                }

                var options = new SharingOptions
                {
                    VisualAnchor = new VisualAnchor(shareButton)
                };

                await SharingService.Share(sharingMessage, options);
            });
        }

        /// <summary>
        /// Shares the trailer currently shown when it is a MovieTrailerItemViewModel, or else the
        /// movie's first trailer. Nothing is shared when neither exists. The link is built from
        /// CorporateFilmId.
        /// </summary>
        async Task ShareTrailer(object shareButton)
        {
            await ExecuteActionSafe(async () =>
            {
                var currentMovieTrailer = (CurrentMediaItem as MovieTrailerItemViewModel)?.Model ?? MovieDetails.Trailers?.FirstOrDefault();

                if (currentMovieTrailer != null)
                {
                    string sharingLink = ApiService.GetTrailerSharingLink(MovieDetails.CorporateFilmId, currentMovieTrailer);

                    await SharingService.Share(sharingLink, new SharingOptions
                    {
                        VisualAnchor = new VisualAnchor(shareButton)
                    });
                }
            });
        }
    }
}
