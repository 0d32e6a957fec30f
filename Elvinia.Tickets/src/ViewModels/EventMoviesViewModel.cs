/*
 * Loads the movies shown within one event and wraps each as an EventMovieViewModel that shares the
 * owner's OpenMovieCommand. Automatic loading is switched off, so loading happens only when the
 * owning EventDetailsViewModel calls Init with the id and then Reload, or LoadIfEmpty during its
 * own load. Without an id nothing is requested.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels
{
    public class EventMoviesViewModel : CollectionViewModel<MovieDetails, EventMovieViewModel>
    {
        #region fields
        protected readonly IElviniaApiService ApiServcie;
        #endregion
        #region commands

        #endregion
        public EventDetailsViewModel Owner { get; }
        #region properties
        public string EventId { get; set; }
        #endregion
        #region ctors
        public EventMoviesViewModel(IElviniaApiService apiService, EventDetailsViewModel owner)
        {
            // No load on first display and no auto refresh; the owner drives loading.
            Settings.AutoLoading.CanLoadInitially = false;
            Settings.AutoLoading.CanAutoRefresh = false;
            Settings.CanShowRefresingErrorInSnackbar = true;
            DataStatus.EmptyPlacehodler.Message = StringResources.EventDetails_NoFilmSessionsYet;
            DataStatus.EmptyPlacehodler.Icon = "ic_search_movies.png";

            ApiServcie = apiService;

            Owner = owner;
        }
        #endregion
        #region methods
        public void Init(string eventId)
        {
            EventId = eventId;
        }
        /// <summary>
        /// No date filter is sent, as default(DateTime?) is null.
        /// </summary>
        public override async Task<ICollection<MovieDetails>> PerformRequest(CollectionRequestSettings request) => await ApiServcie.FetchEventMovies(EventId, default(DateTime?));
        protected override async Task LoadData(TimeSpan minRequestDuration, bool isRefreshForced)
        {
            // Skips the request until Init has supplied a non-empty id.
            if (string.IsNullOrEmpty(EventId))
            {
                return;
            }

            await base.LoadData(minRequestDuration, isRefreshForced);
        }
        protected override EventMovieViewModel ConvertItem(MovieDetails item) => new EventMovieViewModel(item, Owner.OpenMovieCommand);
        public async Task LoadIfEmpty()
        {
            // Loads only while active and only when no data is loaded yet, so repeated owner loads
            // do not refetch.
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
        #endregion
    }

    /// <summary>
    /// Thin wrapper around one movie; a null model gives null title and poster and false for
    /// IsPresellingSoon.
    /// </summary>
    public class EventMovieViewModel
    {
        public MovieDetails Model { get; }
        public System.Windows.Input.ICommand OpenMovieCommand { get; }

        public string Title => Model?.Title;
        public string PosterImage => Model?.PosterImage;
        public bool IsPresellingSoon => Model?.IsPresellingSoon ?? false;
        #region ctors
        public EventMovieViewModel(MovieDetails model, System.Windows.Input.ICommand openMovieCommand)
        {
            Model = model;
            OpenMovieCommand = openMovieCommand;
        }
        #endregion
    }
}
