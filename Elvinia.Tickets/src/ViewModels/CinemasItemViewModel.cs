/*
 * Presents one cinema together with its movies. The name and address line are read from the model
 * on every access, the favorite status comes from the shared tracker, and the poster list is built
 * once at construction.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Services;
using System.Linq;
using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels
{
    public class CinemasItemViewModel : BaseTools.Core.Common.ObservableObject
    {
        #region Services

        protected readonly IAccountService AccountService;

        #endregion


        public CinemaMovies Model { get; }
        public string[] PosterImages { get; }
        public CinemaFavoriteStatus FavoriteStatus { get; private set; }
        public string Name => Model.Cinema.Name;
        public string AddressLine => Functions.ToCommaString(Model.Cinema.Address1, Model.Cinema.Address2);
        public ICommand OpenMovieCommand { get; set; }


        public CinemasItemViewModel(CinemaMovies model,
            CinemaFavoriteStatusTracker favoriteStatusTracker,
            IAccountService accountService)
        {
            AccountService = accountService;

            Model = model;
            // Passing the whole cinema lets the tracker refresh the shared item's flag, name and
            // address line in one call.
            FavoriteStatus = favoriteStatusTracker.GetFavoriteStatus(Model.Cinema);

            // Holds one poster per movie, in the model's order.
            PosterImages = model.Movies.Select(i => i.PosterImage).ToArray();
        }
    }
}
