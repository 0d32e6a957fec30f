/*
 * Keeps one shared CinemaFavoriteStatus per cinema id, so every list showing the same cinema binds
 * to the same object and sees one flag. An item is created on its first lookup and then stays in
 * the dictionary. When the cinemas service reports a change, the tracker reloads the cinemas from
 * cache and pushes each tracked cinema's flag into its item.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Services;
using System;
using System.Collections.Generic;

namespace Elvinia.Tickets.ViewModels
{
    public class CinemaFavoriteStatusTracker
    {
        #region Services

        private readonly IAccountService AccountService;
        private readonly ICinemasService CinemasService;
        private readonly IElviniaAnalyticsService AnalyticsService;

        #endregion

        #region Fields

        private readonly Dictionary<string, CinemaFavoriteStatus> _items = new Dictionary<string, CinemaFavoriteStatus>();

        #endregion

        public CinemaFavoriteStatusTracker(
            IAccountService accountService,
            ICinemasService cinemasService,
            IElviniaAnalyticsService analyticsService)
        {
            AccountService = accountService;
            CinemasService = cinemasService;
            AnalyticsService = analyticsService;

            CinemasService.CinemasChanged += OnCinemasChanged;
        }

        /// <summary>
        /// Looks up or creates the item, and a null id throws from the dictionary.
        /// </summary>
        public CinemaFavoriteStatus GetFavoriteStatus(string cinemaId)
        {
            if (!_items.TryGetValue(cinemaId, out var item))
            {
                item = new CinemaFavoriteStatus(AccountService, CinemasService, AnalyticsService, cinemaId);
                _items.Add(cinemaId, item);
            }

            return item;
        }

        /// <summary>
        /// Each call overwrites the shared item's confirmed flag with the caller's value, so the
        /// latest caller wins for every view bound to that cinema.
        /// </summary>
        public CinemaFavoriteStatus GetFavoriteStatus(string cinemaId, bool isFavorite)
        {
            var item = GetFavoriteStatus(cinemaId);
            item.Update(isFavorite);

            return item;
        }

        public CinemaFavoriteStatus GetFavoriteStatus(FavoriteCinema cinema)
        {
            var item = GetFavoriteStatus(cinema.Id);
            item.Update(cinema);

            return item;
        }

        /// <summary>
        /// This handler does nothing when the user is logged out or the cached result is null.
        /// Cinemas the tracker has never handed out are skipped, so only items already in use get
        /// updated.
        /// </summary>
        private async void OnCinemasChanged(object sender, EventArgs e)
        {
            if (!AccountService.IsLoggedIn)
            {
                return;
            }

            var cinemas = await CinemasService.FetchCinemas(CacheFetchingMode.Cache);
            if (cinemas == null)
            {
                return;
            }

            foreach (var cinema in cinemas)
            {
                if (_items.TryGetValue(cinema.Id, out var item))
                {
                    item.Update(cinema.IsFavorite);
                }
            }
        }
    }
}
