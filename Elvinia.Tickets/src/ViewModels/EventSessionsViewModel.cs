/*
 * Builds the list of cinemas and their sessions for one event. Cinemas are shown either as day
 * summaries or, once a date is chosen, as that day's sessions at each cinema. Init records the
 * movie and event ids and subscribes to the shared search filters, and each filter change raises
 * the mode properties and reloads. PerformRequest fetches the event's sessions, narrowed to one
 * cinema and day after SwitchToDay, and OnDataChanged turns the result into item view models in
 * CinemaSessions. TryRestoreAllDayMode undoes a SwitchToDay while the flag that SwitchToDay sets
 * still holds.
 */
using BaseTools.Core.Utility;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.ViewModels.Search;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvinia.Tickets.Helpers;
using StringResources = Elvinia.Tickets.Resources.StringResources;

namespace Elvinia.Tickets.ViewModels
{
    public class EventSessionsViewModel : ItemViewModel<List<EventSessions>>, ISessionsViewModel
    {
        protected readonly IElviniaApiService ApiService;
        private List<object> _cinemaSessions = new List<object>();
        /// <summary>
        /// The mode the current CinemaSessions was built for; it is null until the first build, so
        /// the first OnDataChanged always builds.
        /// </summary>
        private bool? _builtAllDayMode;

        public EventSessionsViewModel(IElviniaApiService apiService, MovieDetailsViewModel owner)
        {
            // Nothing loads on creation; loading waits for a call such as LoadIfEmpty, and
            // auto-refresh uses a one-minute minimum interval.
            Settings.AutoLoading.CanLoadInitially = false;
            Settings.AutoLoading.CanAutoRefresh = true;
            Settings.AutoLoading.MinRefreshInterval = TimeSpan.FromMinutes(1);
            Settings.CanShowRefresingErrorInSnackbar = true;

            DataStatus.EmptyPlacehodler.Message = StringResources.MovieDetails_NoSessions;
            DataStatus.EmptyPlacehodler.Icon = "ic_search_movies.png";

            ApiService = apiService;

            // The filters are the owner's own instance, so a date picked on the owner's filter
            // panel drives this view model's mode.
            AdvancedFilters = owner.SearchFilters;
            Owner = owner;

            SwitchToDayCommand = new ActionCommand<CinemaSessionsDay>(SwitchToDay);
        }

        public SearchFiltersViewModel AdvancedFilters { get; }
        public MovieDetailsViewModel Owner { get; }

        public string MovieId { get; set; }
        public string EventId { get; set; }

        public string CinemaId { get; set; }

        internal bool ShouldRestoreAllDaysModeOnGoBack { get; set; }

        /// <summary>
        /// With no selected date every day is listed; picking a date switches to that single day.
        /// </summary>
        public bool IsAllDayMode => !AdvancedFilters.Dates.SelectedDate.HasValue;

        public bool IsGroupedByDaySessionsMode => Owner.IsEventMode && !IsAllDayMode;

        public string SelectedDate => AdvancedFilters?.Dates?.SelectedDate?.ToDateString("d");
        public List<object> CinemaSessions
        {
            get => _cinemaSessions;
            set => SetProperty(ref _cinemaSessions, value);
        }

        public ActionCommand<CinemaSessionsDay> SwitchToDayCommand { get; }

        #region Methods

        /// <summary>
        /// Drills from a day summary into one cinema's day. The cinema id makes PerformRequest
        /// narrow its results, and the flag lets TryRestoreAllDayMode undo the step when going
        /// back.
        /// </summary>
        public void SwitchToDay(CinemaSessionsDay day)
        {
            ShouldRestoreAllDaysModeOnGoBack = true;
            CinemaId = day.CinemaId;
            AdvancedFilters.Dates.ForceSetDate(day.Date);
            AdvancedFilters.ApplyEditedFiltersCommand.InvokeSafe();
        }

        public bool TryRestoreAllDayMode()
        {
            // Returns false and changes nothing unless the flag is set. The flag is cleared first,
            // so a second call is a no-op.
            if (ShouldRestoreAllDaysModeOnGoBack)
            {
                ShouldRestoreAllDaysModeOnGoBack = false;
                CinemaId = null;
                AdvancedFilters.Dates.ForceSetDate(null);
                AdvancedFilters.ApplyEditedFiltersCommand.InvokeSafe();
                return true;
            }

            return false;
        }
        #endregion

        public void Init(MovieDetailsParameters parameters)
        {
            MovieId = parameters.Movie.Id;
            EventId = parameters.EventId;
            // From here on each FiltersChanged event refreshes the mode properties and reloads.
            AdvancedFilters.FiltersChanged += OnFilterChanged;
            OnSessionModeChanged();
        }
        
        private async void OnFilterChanged(object sender, EventArgs e)
        {
            OnSessionModeChanged();
            // With no date selected the view is already back in all-day mode, so a pending restore
            // is dropped; with a date, the flag keeps its value.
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
            // Until Init sets a movie id, loading is skipped.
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
        }

        public override async Task<List<EventSessions>> PerformRequest(RequestSettings request)
        {
            var chosenParameters = AdvancedFilters.ChosenParameters;
            // Narrowing happens only when both a date and a cinema are set, as after SwitchToDay;
            // a date alone returns the event's full list.
            if (chosenParameters.Date != null && !string.IsNullOrEmpty(CinemaId))
            {
                // Keeps only the chosen cinema and copies it with just the sessions whose calendar
                // day equals the chosen date. For example, a chosen date of the 12th at midnight
                // keeps a 19:30 session on the 12th and drops one on the 13th.
                return (await ApiService.FetchEventSessions(EventId, MovieId, null))
                    .Where((it) => it.CinemaId == CinemaId)
                    .Select((it) => new EventSessions
                    {
                        CinemaId = it.CinemaId,
                        CinemaName = it.CinemaName,
                        IsFavoriteCinema = it.IsFavoriteCinema,
                        IsPresellingSoon = it.IsPresellingSoon,
                        Sessions = it.Sessions
                            .Where(s =>
                            {
                                var date = s.Date.Date;
                                return chosenParameters.Date.HasValue && date == chosenParameters.Date.Value;
                            })
                            .ToList()
                    })
                    .ToList();
            }

            return await ApiService.FetchEventSessions(EventId, MovieId, null);
        }
        public bool HasData => CinemaSessions?.Count > 0;

        protected override void OnDataChanged(List<EventSessions> oldData, List<EventSessions> newData)
        {
            base.OnDataChanged(oldData, newData);

            // Rebuilds are skipped only when both the data and the mode it was built for are
            // unchanged, so a mode switch with the same data still rebuilds.
            if (SessionsAreSame(oldData, newData) && _builtAllDayMode == IsAllDayMode)
                return;

            _builtAllDayMode = IsAllDayMode;
            // Cleared first, so a skipped or failed build leaves an empty list rather than the
            // previous one.
            CinemaSessions = new List<object>();

            try
            {
                if (Data != DataStatus.DefaultValue)
                {
                    if (IsAllDayMode)
                    {
                        // One day-summary item per cinema. Favorites come first because false
                        // sorts before true, then items sort by name.
                        CinemaSessions = Data
                            .Select(it => new CinemaEventSessionsGroupedByDay(it, Owner.CinemaFavoritesTracker, SwitchToDayCommand))
                            .OrderBy(it => !it.FavoriteStatus.IsFavorite)
                            .ThenBy(it => it.Name).ToList<object>();
                    }
                    else
                    {
                        // One item per cinema, with its nested session groups flattened into a
                        // single list ordered by session date.
                        CinemaSessions = Data
                            .Select(it => new CinemaSessionItemViewModel(it, Owner.CinemaFavoritesTracker)
                            {
                                ShareCommand = Owner.ShareSessionCommand,
                                Sessions = it.Sessions
                                    .SelectMany(sc => sc.Sessions)
                                    .Select(s => new SessionItemViewModel(s)
                                    {
                                        Command = Owner.PurchaseTicketsCommand
                                    })
                                    .OrderBy(s => s.Date)
                                    .ToList()
                            })
                            .OrderBy(it => !it.FavoriteStatus.IsFavorite)
                            .ThenBy(it => it.Name).ToList<object>();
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

        private bool SessionsAreSame(List<EventSessions> oldData, List<EventSessions> newData)
        {
            return oldData.IsSequenceEqualTo(newData, EventSessions.EqualityComparer);
        }
    }
}
