/*
 * Builds the list of cinemas showing one movie from date-grouped session data, either as
 * per-cinema day summaries or as each cinema's session list. In advanced search mode the request
 * uses the shared advanced filters; otherwise it uses the location and day last recorded from the
 * simple filters. OnSimpleFiltersChanged reloads only when that location or day has changed.
 * OnDataChanged regroups the flat sessions by cinema, placing the top cinema first. SwitchToDay
 * and TryRestoreAllDayMode drill into one cinema's day and back, saving and restoring the top
 * cinema.
 */
using BaseTools.Core.Utility;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.ViewModels.Search;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Services;
using StringResources = Elvinia.Tickets.Resources.StringResources;

namespace Elvinia.Tickets.ViewModels
{
    public class MovieSessionsViewModel : ItemViewModel<List<DateSessions>>, ISessionsViewModel
    {
        protected readonly IAccountService AccountService;
        private List<object> _cinemaSessions = new List<object>();
        /// <summary>
        /// The top cinema from before SwitchToDay replaced it; TryRestoreAllDayMode puts it back.
        /// </summary>
        private string _originalTopCinemaId;
        private DateTime? _selectedDate;
        /// <summary>
        /// The location and the day in the field above, last applied from the simple filters;
        /// OnSimpleFiltersChanged compares against them to avoid repeat reloads.
        /// </summary>
        private LocationCinema _selectedLocation = new LocationCinema();

        public MovieSessionsViewModel(IAccountService accountService, MovieDetailsViewModel owner)
        {
            Settings.AutoLoading.CanLoadInitially = false;
            Settings.AutoLoading.CanAutoRefresh = true;
            Settings.AutoLoading.MinRefreshInterval = TimeSpan.FromMinutes(1);
            Settings.CanShowRefresingErrorInSnackbar = true;

            DataStatus.EmptyPlacehodler.Message = StringResources.MovieDetails_NoSessions;
            DataStatus.EmptyPlacehodler.Icon = "ic_search_movies.png";
            
            AccountService = accountService;

            AdvancedFilters = owner.SearchFilters;
            Filters = owner.Filters;
            Owner = owner;

            SwitchToDayCommand = new ActionCommand<CinemaSessionsDay>(SwitchToDay);

            // Records the current simple filters right away and starts a reload if they differ
            // from the initial empty values.
            OnSimpleFiltersChanged();
        }

        public SearchFiltersViewModel AdvancedFilters { get; }
        public SimpleFiltersViewModel Filters { get; }
        public MovieDetailsViewModel Owner { get; }

        public string MovieId { get; set; }
        public string TopCinemaId { get; set; }

        internal bool ShouldRestoreAllDaysModeOnGoBack { get; set; }

        /// <summary>
        /// All-day mode exists only in advanced search with no date. Outside advanced search both
        /// mode flags are false and the per-cinema session list is built.
        /// </summary>
        public bool IsAllDayMode => Owner.IsInAdvancedSearchMode && !AdvancedFilters.Dates.SelectedDate.HasValue;

        public bool IsGroupedByDaySessionsMode => Owner.IsInAdvancedSearchMode && !IsAllDayMode;

        public string SelectedDate => AdvancedFilters?.Dates?.SelectedDate?.ToDateString("d");
        public List<object> CinemaSessions
        {
            get => _cinemaSessions;
            set => SetProperty(ref _cinemaSessions, value);
        }

        public ActionCommand<CinemaSessionsDay> SwitchToDayCommand { get; }

        #region Methods

        /// <summary>
        /// Besides drilling into the day, makes the chosen cinema the top cinema so it sorts first,
        /// and saves the previous one for the restore.
        /// </summary>
        public void SwitchToDay(CinemaSessionsDay day)
        {
            ShouldRestoreAllDaysModeOnGoBack = true;
            _originalTopCinemaId = TopCinemaId;
            TopCinemaId = day.CinemaId;
            AdvancedFilters.Dates.ForceSetDate(day.Date);
            AdvancedFilters.ApplyEditedFiltersCommand.InvokeSafe();
        }

        public bool TryRestoreAllDayMode()
        {
            if (ShouldRestoreAllDaysModeOnGoBack)
            {
                ShouldRestoreAllDaysModeOnGoBack = false;
                TopCinemaId = _originalTopCinemaId;
                AdvancedFilters.Dates.ForceSetDate(null);
                AdvancedFilters.ApplyEditedFiltersCommand.InvokeSafe();
                return true;
            }

            return false;
        }
        #endregion

        public void Init(MovieDetailsParameters parameters)
        {
            // The corporate film id is what PerformRequest later sends as the movie id.
            MovieId = parameters.Movie.CorporateFilmId;
            TopCinemaId = parameters.TopCinemaId;
            // Filter changes are observed only when the owner groups by day; otherwise Init
            // subscribes to nothing.
            if (Owner.IsGroupedByDay)
            {
                AdvancedFilters.FiltersChanged += OnFilterChanged;
                OnSessionModeChanged();
            }
        }
        
        private async void OnFilterChanged(object sender, EventArgs e)
        {
            OnSessionModeChanged();
            // A pending restore survives only while a date is still selected.
            ShouldRestoreAllDaysModeOnGoBack &= !IsAllDayMode;

            await Reload();
        }

        private void OnSessionModeChanged()
        {
            OnPropertyChanged(nameof(IsAllDayMode));
            OnPropertyChanged(nameof(IsGroupedByDaySessionsMode));
            OnPropertyChanged(nameof(SelectedDate));
        }

        protected override async Task LoadData(TimeSpan minRequestDuration, bool isRefreshForced)
        {
            if (string.IsNullOrEmpty(MovieId))
                return;

            await base.LoadData(minRequestDuration, isRefreshForced);
        }

        public async Task LoadIfEmpty()
        {
            if (!IsViewModelActive)
                return;

            if (DataStatus.IsDataLoaded)
                return;

            await LoadDataIfRequired();
        }

        public void OnSimpleFiltersChanged()
        {
            try
            {
                var location = Filters.Location;
                var selectedDate = Filters.Dates.SelectedDate?.Date;
                // Location is compared by Id and Type, and the date by calendar day. For example,
                // moving from 10:00 to 18:00 on the same day does not reload.
                if (_selectedLocation.Id == location.Id && _selectedLocation.Type == location.Type && _selectedDate == selectedDate)
                    return;

                _selectedLocation = location;
                _selectedDate = selectedDate;

                // The reload is started without being awaited. Errors thrown while reading the
                // filters or starting it are swallowed.
                Reload();
            }
            catch
            { }
        }

        public override async Task<List<DateSessions>> PerformRequest(RequestSettings request)
        {
            var options = AdvancedFilters.ChosenParameters;

            // Advanced search sends location, date, technologies and versions from the advanced
            // filters; the simple path sends only location and day.
            if (Owner.IsInAdvancedSearchMode)
                return await AccountService.GetMovieSessions(options.Location, options.Date, MovieId, options.Technologies, options.Versions);

            // Waits for the filters, so that the request goes out with the day the picker settles on.
            await Filters.WaitWhenInitialized();
            // Stores the requested day, so a following OnSimpleFiltersChanged with the same day
            // and location does not reload again.
            var selectedDate = _selectedDate = Filters.Dates.SelectedDate?.Date;
            return await AccountService.GetMovieSessions(_selectedLocation, selectedDate, MovieId);
        }

        public bool HasData => CinemaSessions?.Count > 0;

        protected override void OnDataChanged(List<DateSessions> oldData, List<DateSessions> newData)
        {
            base.OnDataChanged(oldData, newData);

            // Only the data is compared here; the mode is not part of the check.
            if (SessionsAreSame(oldData, newData))
                return;

            // Cleared first, so a skipped or failed build leaves an empty list.
            CinemaSessions = new List<object>();

            try
            {
                if (Data != DataStatus.DefaultValue)
                {
                    if (IsAllDayMode)
                    {
                        // Flattens all dates into one session list and groups it by cinema, one
                        // day-summary item per cinema. The top cinema sorts first, then favorites,
                        // then name; for example, with top cinema B and favorite A the order is B,
                        // then A, then the rest alphabetically.
                        CinemaSessions = Data
                            .SelectMany(i => i.Sessions)
                            .GroupBy(i => i.CinemaId)
                            .Select(i => new CinemaSessionsGroupedByDay(i, Owner.CinemaFavoritesTracker, SwitchToDayCommand))
                            .OrderBy(i => i.Model.CinemaId != TopCinemaId)
                            .ThenBy(i => !i.FavoriteStatus.IsFavorite)
                            .ThenBy(i => i.Name).ToList<object>();
                    }
                    else
                    {
                        // Each cinema item takes its header data from the group's first session
                        // and lists all of the group's sessions ordered by date.
                        CinemaSessions = Data
                            .SelectMany(i => i.Sessions)
                            .GroupBy(i => i.CinemaId)
                            .Select(i => new CinemaSessionItemViewModel(i.First(), Owner.CinemaFavoritesTracker)
                            {
                                ShareCommand = Owner.ShareSessionCommand,
                                Sessions = i.Select(j => new SessionItemViewModel(j)
                                {
                                    Command = Owner.PurchaseTicketsCommand
                                })
                                    .OrderBy(j => j.Date)
                                    .ToList()
                            })
                            .OrderBy(i => i.CinemaId != TopCinemaId)
                            .ThenBy(i => !i.FavoriteStatus.IsFavorite)
                            .ThenBy(i => i.Name).ToList<object>();
                    }
                }
            }
            catch (Exception)
            {
                // Any error while building leaves the list empty rather than half built.
                CinemaSessions = new List<object>();
            }

            OnPropertyChanged(nameof(HasData));
        }

        private bool SessionsAreSame(List<DateSessions> oldData, List<DateSessions> newData)
        {
            return oldData.IsSequenceEqualTo(newData, DateSessions.EqualityComparer);
        }
    }
}
