/*
 * Wraps one cinema entry of a session listing. It takes the name and id from either a Session or
 * an EventSessions model and binds to the tracker's shared favorite status for that cinema.
 */
using Elvinia.Tickets.Data.Models;
using System.Collections.Generic;
using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels
{
    public class CinemaSessionItemViewModel : BaseTools.Core.Common.ObservableObject
    {
        #region Properties

        public string Name { get; }
        public string CinemaId { get; }
        public List<SessionItemViewModel> Sessions { get; set; }
        public ICommand ShareCommand { get; set; }
        public CinemaFavoriteStatus FavoriteStatus { get; }

        #endregion

        public CinemaSessionItemViewModel(Session model, CinemaFavoriteStatusTracker favoritesTracker)
        {
            Name = model.CinemaName;
            CinemaId = model.CinemaId;
            // A null IsFavoriteCinema is passed on as false, which also overwrites the shared
            // item's confirmed flag for every view bound to that cinema.
            FavoriteStatus = favoritesTracker.GetFavoriteStatus(CinemaId, model.IsFavoriteCinema ?? false);
        }
        public CinemaSessionItemViewModel(EventSessions model, CinemaFavoriteStatusTracker favoritesTracker)
        {
            Name = model.CinemaName;
            CinemaId = model.CinemaId;
            FavoriteStatus = favoritesTracker.GetFavoriteStatus(CinemaId, model.IsFavoriteCinema ?? false);
        }
    }
}
