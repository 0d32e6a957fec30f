/*
 * Async contract for cinemas and locality: fetch all or favorite cinemas, resolve locality and
 * city, save favorite flags, react to sign-in changes, and notify listeners.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services.Primitives;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elvinia.Tickets.Data.Services
{
    public interface ICinemasService
    {
        Task<List<FavoriteCinema>> FetchCinemas(CacheFetchingMode mode);

        Task<Locality> FetchLocality();

        Task<City> FetchCity(string localityCode);

        Task OnAuthenticationStatusChanged();

        Task ChangeFavoriteStatus(IEnumerable<FavoriteCinema> updatedCinemas);

        Task SaveFavoriteCinema(string id, bool isFavorite);

        Task SaveFavoriteCinemas(IEnumerable<FavoriteCinema> cinemas);

        /// <summary>
        /// EventHandler carries no cinema data, so listeners have to fetch to read the new list.
        /// </summary>
        event EventHandler CinemasChanged;

        Task<List<FavoriteCinema>> FetchFavoriteCinemas();
    }
}
