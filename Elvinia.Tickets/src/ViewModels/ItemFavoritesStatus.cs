/*
 * Tracks and toggles whether one movie or event is in the signed-in user's watchlist. The
 * constructors chain down to the full one, resolving the snackbar service from ServiceFactory when
 * none is given. FavoriteCommand runs ChangeIsFavorite, which calls the add or remove method for
 * the Kind. IsFavorite flips only after that call completes without an exception. A failure
 * instead shows an error snackbar and leaves the state unchanged.
 */
using BaseTools.Core.DI;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels
{
    public class ItemFavoritesStatus : BaseTools.Core.Common.ObservableObject
    {
        protected readonly IAccountService AccountService;
        protected readonly ISnackbarService SnackbarService;
        private bool _isFavorite;

        public string ItemId { get; }
        public string Title { get; }
        public WatchlistCollectionKind Kind { get; }

        /// <summary>
        /// A null IsInWatchlist counts as not in the watchlist.
        /// </summary>
        public ItemFavoritesStatus(Event eventData, IAccountService accountService)
            : this(WatchlistCollectionKind.Event, eventData.EventId, eventData.Title, eventData.IsInWatchlist ?? false, accountService)
        {
        }

        public ItemFavoritesStatus(Movie movie, IAccountService accountService)
            : this(WatchlistCollectionKind.Movie, movie.Id, movie.Title, movie.IsInWatchlist ?? false, accountService)
        {
        }

        public ItemFavoritesStatus(WatchlistCollectionKind kind, string itemId, string title, bool isFavorite, IAccountService accountService)
            : this(kind, itemId, title, isFavorite, accountService, ServiceFactory.Instance.Resolve<ISnackbarService>())
        {
        }

        public ItemFavoritesStatus(WatchlistCollectionKind kind, string itemId, string title, bool isFavorite, IAccountService accountService, ISnackbarService snackbarService)
        {
            AccountService = accountService;
            SnackbarService = snackbarService;

            ItemId = itemId;
            Title = title;
            Kind = kind;

            IsFavorite = isFavorite;

            FavoriteCommand = new ActionCommand(ChangeIsFavorite);
            // Captured once at construction, so a later login or logout does not change it.
            IsFavoriteAvailable = AccountService.IsLoggedIn;
        }

        public bool IsFavoriteAvailable { get; }

        public bool IsFavorite
        {
            get => _isFavorite;
            set => SetProperty(ref _isFavorite, value);
        }

        public ActionCommand FavoriteCommand { get; }

        private async Task ChangeIsFavorite()
        {
            // The target state is computed first, while IsFavorite keeps its old value until the
            // service call succeeds.
            bool isFavorite = !IsFavorite;
            bool isSuccess = true;

            try
            {
                if (isFavorite)
                {
                    // A Kind other than Movie or Event makes no call, but it still counts as
                    // success and flips IsFavorite.
                    switch (Kind)
                    {
                        case WatchlistCollectionKind.Movie:
                            await AccountService.AddMovieToWatchlist(ItemId, Title);
                            break;

                        case WatchlistCollectionKind.Event:
                            await AccountService.AddEventToWatchlist(ItemId, Title);
                            break;
                    }
                }
                else
                {
                    switch (Kind)
                    {
                        case WatchlistCollectionKind.Movie:
                            await AccountService.RemoveMovieFromWatchlist(ItemId, Title);
                            break;

                        case WatchlistCollectionKind.Event:
                            await AccountService.RemoveEventFromWatchlist(ItemId, Title);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is turned into a user-facing message and shown in the app's red
                // colour. isSuccess is cleared so the flag is not flipped.
                string message = SnackbarErrorMessageUtility.GetErrorMessage(ex);
                SnackbarService.ShowSnackbar(message, App.MainRedColor, true, 4500);
                isSuccess = false;
            }

            // IsFavorite changes only here, so a failed add or remove leaves the toggle showing
            // the server's last known state.
            if (isSuccess)
            {
                IsFavorite = isFavorite;
            }
        }
    }
}
