/*
 * Declares the contract for account and catalogue data. It covers authentication, profile and
 * password changes, the bonus card, favourite genres and cinemas, the watchlist and booking
 * history. It also lists movies, events, cinemas and sessions by location and date. Most members
 * are asynchronous and return a Task. Changes of state are announced through events: session
 * expiry, a change of authentication status, bonus card activity and watchlist updates. Several
 * queries take a nullable date, so implementations receive null as a distinct case.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Requests;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Helpers;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using AppleWallet;

using Xamarin.Forms.Internals;

namespace Elvinia.Tickets.Services
{
	public interface IAccountService
	{
		event EventHandler SessionExpired;
		event EventHandler AuthenticatedStatusChanged;
		event EventHandler<EventArg<bool>> IsBonusCardActiveChanged;

		bool IsLoggedIn { get; }
		bool IsFirstRun { get; set; }

		Task SignIn(string email, string password);
		/// <summary>
		/// Overload that completes sign-in from a response object that was already obtained,
		/// instead of from credentials.
		/// </summary>
		Task SignIn(SignInResponse response);
		void ForceFiltersReload();
		Task SignOut();
		Task SignUp(User user);
		Task DeleteAccount();
		void ClearSettings();
		Task<BonusBalance> GetBonusBalance();
		Task<bool> GetIsBonusCardActive();
		Task<PKPassWrapper> LoadBonusCardWalletPackage();
		Task<List<BonusCardRechargeItem>> GetBonusCardRechargeItems();
		Task<PaymentInitData> RechargeBonusCard(string rechargeItemId);
		Task<List<FavoriteGenre>> GetFavoriteGenres();
		Task SaveFavoriteGenres(List<FavoriteGenre> genres);
		Task<List<LocationCinema>> GetLocations();
		/// <summary>
		/// isComingSoon and isTopMovies default to false, so callers that pass only location, movie
		/// and cinema get both flags off.
		/// </summary>
		Task<List<DateTime>> GetAvailableSessionDates(LocationCinema location, string movieId, string cinemaId, bool isComingSoon = false, bool isTopMovies = false);
		Task<List<DateTime>> GetAvailableMovieMonths(string movieId, bool isComingSoon);
		Task<List<DateTime>> GetAvailableEventMonths();
		Task<List<Movie>> GetMoviesUpcoming(LocationCinema location, DateTime? date);
		Task<List<Movie>> GetMoviesTop(LocationCinema location, DateTime? date);
		Task<List<Movie>> GetMovies (LocationCinema location, DateTime? date);
		Task<List<Event>> GetEvents(LocationCinema location, DateTime? date);
		Task<List<CinemaMovies>> GetCinemasWithMovies(LocationCinema location, DateTime? date);
		/// <summary>
		/// Takes a CacheFetchingMode that decides how cached data is used; the parameterless
		/// overload below leaves that choice to the implementation.
		/// </summary>
		Task<User> GetUser(CacheFetchingMode cacheMode);
		Task<User> GetUser();
		Task RefreshUserIfNeeded();
		Task<UpdateInfoServicesRequestData> UpdateInfoServices(UpdateInfoServicesRequestData updateInfoServicesRequestData);
		Task<UserPersonalInfo> UpdatePersonalData(UpdatePersonalDataRequestData updatePersonalDataRequestData);
		Task ChangePassword(ChangePasswordRequestData changePasswordRequestData);
		Task ResetPassword(string email);
		Task RemoveItemsFromWatchlist(IEnumerable<string> removedIds);
		Task<Watchlist> FetchWatchlist(CacheFetchingMode cacheMode);
		Task AddMovieToWatchlist(string movieId, string title);
		Task RemoveMovieFromWatchlist(string movieId, string title);
		Task AddEventToWatchlist(string eventId, string title);
		Task RemoveEventFromWatchlist(string eventId, string title);
		event EventHandler WatchlistUpdated;
		Task<MovieDetails> GetMovie(string id);
		Task<Event> GetEvent(string id);
		Task<FavoriteCinema> GetCinema(string id);

		/// <summary>
		/// technologies and versions default to null, so leaving them out passes null rather than
		/// an empty list.
		/// </summary>
		Task<List<DateSessions>> GetMovieSessions(LocationCinema location, DateTime? date, string movieId, List<ExtendedFilterItem> technologies = null, List<ExtendedFilterItem> versions = null);
		Task<List<MovieSessions>> GetCinemaSessions(DateTime? date, string cinemaId);
		Task<List<MovieSessions>> GetFavoriteCinemaMovies(DateTime? date, string cinemaId, bool isComingSoon, bool isTopMovies);
		Task<SessionDetails> GetSession(string id);
		Task<List<HistoryItem>> GetHistory(DateTime? dateTo);

		Task<bool> ValidateEmail(string email);

		Task PreloadData(bool preloadBookings = false);

		Task<List<FavoriteCinema>> FetchFavoriteCinemas();
		/// <summary>
		/// location is passed by ref, so the implementation can replace the caller's variable with
		/// a different LocationCinema, not only change its contents.
		/// </summary>
		void CheckLocation(ref LocationCinema location);
	}
}
