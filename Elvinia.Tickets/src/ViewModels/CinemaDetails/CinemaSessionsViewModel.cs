/*
 * Loads and shapes the session list for one cinema on the date chosen in the owner's filter.
 * PerformRequest asks the account service for that cinema and date. OnDataChanged turns the result
 * into movie items sorted by title, each with sessions sorted by date and wired to the owner's
 * commands. No request is made until Init supplies a cinema id, and automatic refreshes then come
 * no more often than once a minute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BaseTools.Core.Utility;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels.CinemaDetails
{
    public class CinemaSessionsViewModel : ItemViewModel<List<MovieSessions>>
    {
        protected readonly IAccountService AccountService;

        private DateTime? _filterDate;
        private List<object> _movieSessions = new List<object>();

        public CinemaSessionsViewModel(IAccountService accountService, CinemaDetailsViewModel owner)
        {
            // Initial loading is left to the owner, which calls LoadIfEmpty once the cinema id is
            // known.
            Settings.AutoLoading.CanLoadInitially = false;
            Settings.AutoLoading.CanAutoRefresh = true;
            Settings.AutoLoading.MinRefreshInterval = TimeSpan.FromMinutes(1);
            Settings.CanShowRefresingErrorInSnackbar = true;

            DataStatus.EmptyPlacehodler.Message = StringResources.Cinemas_NoMoviesInCinema;
            DataStatus.EmptyPlacehodler.Icon = "ic_search_movies.png";

            AccountService = accountService;
            Filters = owner.Filters;
            Owner = owner;
            // Seeds _filterDate from the shared filter; if a date is already selected, this calls
            // Reload before any CinemaId exists.
            OnFilterParametersChanged();
        }

        public SimpleFiltersViewModel Filters { get; }

        public CinemaDetailsViewModel Owner { get; }

        public string CinemaId { get; set; }

        public List<object> MovieSessions
        {
            get => _movieSessions;
            set => SetProperty(ref _movieSessions, value);
        }

        public void Init(string cinemaId)
        {
            CinemaId = cinemaId;
        }

        protected override async Task LoadData(TimeSpan minRequestDuration, bool isRefreshForced)
        {
            // With no cinema id there is no request; this covers calls made before Init, such as
            // the Reload from the constructor.
            if (string.IsNullOrEmpty(CinemaId))
            {
                return;
            }

            await base.LoadData(minRequestDuration, isRefreshForced);
        }

        /// <summary>
        /// Skips the load while the view model is inactive or once data has loaded, so repeated
        /// calls from the owner's Init and LoadData do not request again.
        /// </summary>
        public async Task LoadIfEmpty()
        {
            if (!IsViewModelActive)
            {
                return;
            }

            if (DataStatus.IsDataLoaded)
            {
                return;
            }

            await LoadDataIfRequired();
        }

        public void OnFilterParametersChanged()
        {
            // Compares only the date part, so moving from 14:00 to 18:00 on the same day leaves
            // _filterDate equal and starts no reload.
            DateTime? date = Filters.Dates?.SelectedDate?.Date;
            if (_filterDate == date)
            {
                return;
            }

            _filterDate = date;

            Reload();
        }

        public override async Task<List<MovieSessions>> PerformRequest(RequestSettings request)
        {
            var selectedDate = Filters.Dates.SelectedDate?.Date;
            var result = await AccountService.GetCinemaSessions(selectedDate, CinemaId);
            // An empty answer waits for the filter to finish initializing before it is returned.
            if (result.Count == 0)
            {
                await Filters.WaitWhenInitialized();
            }
            else
            {
                // Moves the filter to the day of the first movie's first session when that day
                // differs from the selected one. Only the day of the month is compared, and a null
                // selected date always differs: with no date selected and a first show on the
                // 15th, the filter is forced to that date.
                var firstShowTime = result.First().Sessions.FirstOrDefault()?.ShowTime;
                if (firstShowTime.HasValue && selectedDate?.Day != firstShowTime.Value.Day)
                {
                    selectedDate = firstShowTime?.Date;
                    Filters.Dates.ForceSetDate(selectedDate.Value);
                }
            }

            return result;
        }

        public bool HasData => MovieSessions?.Count > 0;

        protected override void OnDataChanged(List<MovieSessions> oldData, List<MovieSessions> newData)
        {
            base.OnDataChanged(oldData, newData);

            // Data that is the same under MovieSessions.EqualityComparer leaves the existing items
            // in place, so a refresh that returns the same sessions does not rebuild the list.
            if (AreEqual(oldData, newData))
            {
                return;
            }

            // Cleared first so that a failure while building leaves an empty list, which the catch
            // also sets.
            MovieSessions = new List<object>();
            try
            {
                if (Data != DataStatus.DefaultValue)
                {
                    MovieSessions = Data
                        .Select(i => new MovieSessionItemViewModel(i)
                        {
                            ViewMovieDetailsCommand = Owner.ViewMovieDetailsCommand,
                            ShareCommand = Owner.ShareSessionCommand,

                            Sessions = i.Sessions
                                .Select(j => new SessionItemViewModel(j)
                                {
                                    Command = Owner.PurchaseTicketsCommand,
                                })
                                .OrderBy(j => j.Date)
                                .ToList()
                        })
                        .OrderBy(i => i.MovieTitle)
                        .ToList<object>();
                }
            }
            catch (Exception)
            {
                MovieSessions = new List<object>();
            }

            // HasData is derived from MovieSessions, so it is re-announced after every rebuild,
            // including the empty one.
            OnPropertyChanged(nameof(HasData));
        }

        private bool AreEqual(List<MovieSessions> oldData, List<MovieSessions> newData)
        {
            return oldData.IsSequenceEqualTo(newData, Elvinia.Tickets.Data.Models.MovieSessions.EqualityComparer);
        }
    }
}
