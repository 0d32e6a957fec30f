/*
 * Searches movies through the API using the filters held in a child SearchFiltersViewModel, and
 * shows the results as MovieSearchItemViewModel rows. Loading is not automatic. Init restores
 * saved search preferences when the current filters are default. Each FiltersChanged event resets
 * the results, saves the chosen parameters and, while the view model is active, loads data again.
 * Each request first waits half a second and returns nothing if it was cancelled during that time.
 * The bonus-card flag is read whenever the view appears and is kept current through an
 * account-service event while the view is shown.
 */
using BaseTools.Core.Utility;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.Views.Controls;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels.Search
{
    public class SearchViewModel : CollectionViewModel<MovieDetails, MovieSearchItemViewModel>
    {
        /// <summary>
        /// PerformRequest waits this long before deciding whether to call the API.
        /// </summary>
        private static readonly TimeSpan DelayToWaitForNextCharacter = TimeSpan.FromMilliseconds(500);

        protected readonly IAccountService AccountService;
        protected readonly IElviniaApiService ApiService;
        protected readonly IUserSettingsService SettingsService;

        private bool _isBonusCardActive;
        public bool IsBonusCardActive
        {
            get => _isBonusCardActive;
            set => SetProperty(ref _isBonusCardActive, value);
        }

        public SearchViewModel(
            IAccountService accountService,
            IElviniaApiService apiService,
            IUserSettingsService settingsService)
        {
            ApiService = apiService;
            AccountService = accountService;
            SettingsService = settingsService;
            // PerformRequest reads request.CancellationToken.Value, so requests must carry a
            // token.
            Settings.UseCancellationTokens = true;
            Settings.CanShowRefresingErrorInSnackbar = true;
            // With initial and automatic loading turned off, loads are started from
            // OnFiltersChanged instead.
            Settings.AutoLoading.CanLoadInitially = false;
            Settings.AutoLoading.CanAutoRefresh = false;
            ShowBonusCardPopupCommand = new ActionCommand(() => PopupNavigation.Instance.PushAsync(new BonusCardPopup()));

            DataStatus.EmptyPlacehodler.Icon = "ic_search_movies.png";
            DataStatus.EmptyPlacehodler.Message = StringResources.Search_NoMovies;

            AdvancedSearchFilters = new SearchFiltersViewModel(AccountService, apiService);
            ChildrenViewModels.Add(AdvancedSearchFilters);
            AdvancedSearchFilters.FiltersChanged += OnFiltersChanged;
        }

        public ICommand ShowBonusCardPopupCommand { get; }

        public override async void Init(object initData)
        {
            base.Init(initData);
            var searchPreferences = await SettingsService.LoadSearchPreferences();
            // Saved preferences are applied only when the user has not set any filter. The current
            // search term is copied into them so that it survives ApplyParameters.
            if (searchPreferences != null && AdvancedSearchFilters.AreFiltersDefault)
            {
                searchPreferences.SearchTerm = AdvancedSearchFilters.SearchTerm;
                AdvancedSearchFilters.ApplyParameters(searchPreferences);
            }
        }

        /// <summary>
        /// Old results are cleared and preferences saved on every change. When the view model is
        /// inactive, only that part runs.
        /// </summary>
        private async void OnFiltersChanged(object sender, EventArgs e)
        {
            Reset();
            SettingsService.SaveSearchPreferences(AdvancedSearchFilters.ChosenParameters);
            if (IsViewModelActive)
            {
                await LoadDataIfRequired();
            }
        }

        public SearchFiltersViewModel AdvancedSearchFilters { get; }

        public override async Task<ICollection<MovieDetails>> PerformRequest(CollectionRequestSettings request)
        {
            await Task.Delay(DelayToWaitForNextCharacter); // Delay request until user is done typing
            // A request cancelled during the delay returns an empty list without logging analytics
            // or calling the API.
            if (request.CancellationToken.Value.IsCancellationRequested)
            {
                return new List<MovieDetails>();
            }

            // Falls back to default parameters if none are chosen.
            var parameters = AdvancedSearchFilters.ChosenParameters ?? new SearchMovieParameters();
            AnalyticsService.FirebaseAnalytics.LogSearchSessionEvent(parameters);
            // Sent as an invariant yyyy-MM-dd string, or null when no date is chosen.
            var searchDate = parameters.Date.HasValue ? parameters.Date.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null;
            var location = parameters.Location;
            // Passed by ref so that CheckLocation can swap the location for this request without
            // reassigning parameters.Location.
            AccountService.CheckLocation(ref location);
            if (LocationCinema.IsForLocations(location))
            {
                // A city id is sent only for a plain location whose Id parses as an integer. For
                // example, Id "12" gives 12, while a non-numeric Id or any other location kind
                // gives null.
                int? cityId = LocationCinema.IsLocation(location) && int.TryParse(location.Id, out int id) ? id : (int?)null;
                return await ApiService.SearchMovies(cityId, searchDate, parameters);
            }
            else
            {
                // All remaining locations use the favourites search with the raw Id, which is null
                // when there is no location.
                return await ApiService.FavoriteSearchMovies(location?.Id, searchDate, parameters);
            }
        }

        protected override MovieSearchItemViewModel ConvertItem(MovieDetails item) => new MovieSearchItemViewModel(item);

        protected override async Task OpenItemAsync(MovieSearchItemViewModel item)
        {
            // Only the Id and CorporateFilmId are copied into a new Movie, and they travel
            // together with the currently chosen filters.
            var parameters = new MovieDetailsParameters
            {
                Movie = new Movie { Id = item.Model.Id, CorporateFilmId = item.Model.CorporateFilmId },
                AdvancedSearchFilters = AdvancedSearchFilters.ChosenParameters
            };
            await CoreMethods.PushPageModel<MovieDetailsViewModel>(parameters, isModal: false, animate: true);
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            IsBonusCardActive = await AccountService.GetIsBonusCardActive();
            // Subscribes after the awaited read. ViewIsDisappearing removes the handler, which
            // limits updates to the time the view is visible.
            AccountService.IsBonusCardActiveChanged += OnIsBonusCardActiveChanged;
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            AccountService.IsBonusCardActiveChanged -= OnIsBonusCardActiveChanged;
        }

        private void OnIsBonusCardActiveChanged(object sender, Xamarin.Forms.Internals.EventArg<bool> e)
        {
            IsBonusCardActive = e.Data;
        }
    }

    public class MovieSearchItemViewModel
    {
        public MovieSearchItemViewModel(MovieDetails details)
        {
            Model = details;
            // Genres stays null when the model has no genre list.
            Genres = Model.Genres?.ToCommaString();
            // Flattens the nested technology collections into one sequence, and stays null when
            // the model has none.
            Technologies = Model.Technologies?.SelectMany(i => i)?.ToCommaString();
            // The start date is formatted with the "d" pattern and placed into the localized
            // description text.
            StartDateDescription = string.Format(StringResources.Search_StartedDateDescription, Functions.ToDateString(Model.StartDate, "d"));
        }

        public MovieDetails Model { get; }
        public string PosterImage => Model.PosterImage;
        public string Title => Model.Title;
        public string Genres { get; }
        public string Technologies { get; }
        public string StartDateDescription { get; }
    }
}
