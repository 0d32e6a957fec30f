/*
 * Wraps one movie for a list cell. The poster is copied once at construction, and a favorites
 * status is built from the movie and the account service. Favoriting is offered only while the
 * account service reports a login, which is read again on each access.
 */
using System.Windows.Input;
using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Services;

namespace Elvinia.Tickets.ViewModels
{
    public class MoviesItemViewModel : ObservableObject
    {
        protected readonly IAccountService AccountService;

        public Movie Model { get; }

        public string PosterImage { get; }

        public ItemFavoritesStatus FavoritesStatus { get; }
        public bool IsFavoriteAvailable => AccountService.IsLoggedIn;

        public ICommand Command { get; set; }

        public MoviesItemViewModel(Movie model, IAccountService accountService)
        {
            Model = model;
            AccountService = accountService;
            FavoritesStatus = new ItemFavoritesStatus(model, AccountService);
            PosterImage = Model.PosterImage;
        }
    }
}
