/*
 * Declares the contract for talking to the ticketing backend. It covers sign-in and auth tokens,
 * the user account and preferences, listings and sessions for movies, events and cinemas, bonus
 * card, watchlist, push subscriptions and notifications, and the ticket purchase flow. Most
 * members return Tasks of model types, while the URL getters and GetTrailerSharingLink, GetFileUrl
 * and GetPricelistUrl are synchronous. CreateOrder is the only member that yields an Order; seat
 * selection, reservation, payment and status calls then key on an orderId string.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Models.Requests;
using Elvinia.Tickets.Data.Services.Primitives;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Refit;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Services
{
    public interface IElviniaApiService
    {
        /// <summary>
        /// Settable, so callers can point the service at another backend address at runtime.
        /// </summary>
        Uri BaseAddress { get; set; }

        string AcceptLanguage { get; set; }

        string ImpressumInfoUrl { get; }

        string DeveloperInfoUrl { get; }

        string BonusCardInfoUrl { get; }

        string B2BContactUrl { get; }
        
        /// <summary>
        /// Plain EventHandler, so subscribers learn only that the session expired, not which call
        /// found it.
        /// </summary>
        event EventHandler SessionExpired;

        #region Sign in

        /// <summary>
        /// The email, Facebook and Apple sign-in routes all return SignInResponse, so callers can
        /// handle each the same way.
        /// </summary>
        Task<SignInResponse> SignIn(string email, string password);

        Task<SignInResponse> LoginWithFacebook(string accessToken);

        Task<SignInResponse> SignInWithApple(string accessToken, string email);

        /// <summary>
        /// Synchronous and takes an AuthToken rather than a SignInResponse, so callers pass in a
        /// token they already hold.
        /// </summary>
        void UpdateAuthToken(AuthToken authTokenResponse);

        #endregion

        #region User

        Task CreateUser(User user);

        Task DeleteUser();

        /// <summary>
        /// Returns the same SignInResponse type as the sign-in calls.
        /// </summary>
        Task<SignInResponse> RefreshAuthToken(string refreshToken);

        Task<List<Document>> FetchLegalInfoDocuments();

        Task<ContactInfo> FetchContactAndHelpInfo();

        Task<ContactInfo> FetchFeedbackInfo();

        /// <summary>
        /// Takes a RequestPriority and returns an ObservableCollection rather than the List used by
        /// most fetches.
        /// </summary>
        Task<ObservableCollection<Booking>> FetchBookings(RequestPriority priority);

        Task CancelBooking(Booking booking);

        /// <summary>
        /// One overload works from a Booking with a priority; the other works from a bare orderId
        /// with no priority. Both return the package as raw bytes.
        /// </summary>
        Task<byte[]> LoadWalletPackage(Booking booking, RequestPriority priority);

        Task<byte[]> LoadWalletPackage(string orderId);
        #endregion

        /// <summary>
        /// Reports backend reachability as a bool.
        /// </summary>
        Task<bool> CanConnectToBackend();
        Task<BonusBalance> FetchBonusBalance();
        Task<Restrictions[]> FetchRestrictions();

        Task<byte[]> LoadBonusCardWalletPackage();

        Task<List<LoyaltyReward>> FetchLoyaltyRewards();

        Task<List<FavoriteGenre>> FetchFavoriteGenres();

        Task SaveFavoriteGenres(List<FavoriteGenre> genres);

        Task<List<FavoriteCinema>> FetchFavoriteCinemas();
        Task<Locality> FetchLocality();
        Task<City> FetchCity(string localityCode);
        Task SaveFavoriteCinemas(List<FavoriteCinema> cinemas);

        Task<Watchlist> FetchWatchlist();

        Task RemoveItemsFromWatchlist(IEnumerable<string> removedIds);

        Task<Watchlist> AddMovieToWatchlist(string movieId);

        Task<Watchlist> AddEventToWatchlist(string eventId);

        /// <summary>
        /// Each Fetch* listing takes a nullable int locationId, and its Favorite* twin takes a
        /// string cinemaId instead; both accept a nullable date.
        /// </summary>
        Task<List<Movie>> FetchMovies(int? locationId, DateTime? date);

        Task<List<Movie>> FavoriteMovies(string cinemaId, DateTime? date);

        Task<List<Movie>> FetchMoviesUpcoming(int? locationId, DateTime? date);

        Task<List<Movie>> FavoriteMoviesUpcoming(string cinemaId, DateTime? date);

        Task<List<Movie>> FetchMoviesTop(int? locationId, DateTime? date);

        Task<List<Movie>> FavoriteMoviesTop(string cinemaId, DateTime? date);

        Task<List<Event>> FetchEvents(int? locationId, DateTime? date);

        Task<List<Event>> FavoriteEvents(string cinemaId, DateTime? date);

        Task<List<CinemaMovies>> FetchCinemasWithMovies(int? locationId, DateTime? date);

        Task<List<CinemaMovies>> FavoriteCinemasWithMovies(string cinemaId, DateTime? date);

        /// <summary>
        /// Unlike the other listings, the search pair takes the date as a string.
        /// </summary>
        Task<List<MovieDetails>> SearchMovies(int? locationId, string date, SearchMovieParameters parameters);

        Task<List<MovieDetails>> FavoriteSearchMovies(string cinemaId, string date, SearchMovieParameters parameters);

        Task<SearchFiltersResponse> FetchSearchFilters();

        Task<User> GetUser();

        Task<UpdateInfoServicesRequestData> UpdateInfoServices(UpdateInfoServicesRequestData updateInfoServicesRequestData);

        Task<UserPersonalInfo> UpdatePersonalData(UpdatePersonalDataRequestData updatePersonalDataRequestData);

        Task ChangePassword(ChangePasswordRequestData changePasswordRequestData);

        Task ResetPassword(string email);

        Task<PushNotificationSubscription> SubscribeToPushNotifications(string platformId, string token);

        Task UpdateSubscriptionToPushNotifications(string id, string token);

        Task UnsubscribeFromPushNotifications(string id);

        Task<MovieDetails> FetchMovie(string id);

        string GetTrailerSharingLink(string movieCorporateId, MovieTrailer trailer);

        Task<Event> FetchEvent(string id);

        Task<FavoriteCinema> FetchCinema(string id);

        /// <summary>
        /// The session lookups narrow results by technology and version filter lists.
        /// </summary>
        Task<List<DateSessions>> FetchMovieSessions(int? locationId, DateTime? date, string movieId,
            List<ExtendedFilterItem> technologies, List<ExtendedFilterItem> versions);

        Task<List<DateSessions>> FavoriteMovieSessions(string cinemaId, DateTime? date, string movieId,
            List<ExtendedFilterItem> technologies, List<ExtendedFilterItem> versions);

        Task<List<MovieSessions>> FetchCinemaSessions(DateTime? date, string cinemaId);

        Task<List<MovieSessions>> FetchCinemaMoviesTop(DateTime? date, string cinemaId);

        Task<List<EventSessions>> FetchEventSessions(string eventId, string movieId, DateTime? date);
        Task<List<MovieDetails>> FetchEventMovies(string eventId, DateTime? date);

        Task<SessionDetails> FetchSession(string id);
        Task<List<HistoryItem>> FetchHistory(DateTime? dateTo);
        Task<List<Genre>> FetchGenres();
        Task<List<LocationCinema>> FetchLocations();

        Task<List<DateTimeOffset>> FetchAvailableSessionDates(int? locationId, string movieId, string cinemaId, bool isComingSoon, bool isTopMovies);

        /// <summary>
        /// Unlike FetchAvailableSessionDates, this variant has no locationId parameter.
        /// </summary>
        Task<List<DateTimeOffset>> FavoriteeAvailablSessionDates(string movieId, string cinemaId, bool isComingSoon, bool isTopMovies);

        Task<List<DateTimeOffset>> FetchAvailableMovieMonths(string movieId, bool isComingSoon);

        Task<List<DateTimeOffset>> FetchAvailableEventMonths();

        Task<List<FavoriteCinema>> FetchCinemas();

        string GetFileUrl(string path);

        Task<SeatPlan> FetchSeatPlan(string cinemaId, string sessionId);

        Task<List<CinemaAreaCategory>> FetchAreaCategories(string cinemaId, string sessionId);

        /// <summary>
        /// Starts the purchase flow: the calls below take an orderId string rather than the Order
        /// itself.
        /// </summary>
        Task<Order> CreateOrder(string cinemaId);

        Task<SelectedSeatsResponse> SelectSeats(string orderId, string sessionId,
            OrderTicketsRequestData orderTicketsRequestData);

        Task<ResultResponse> ValidateEmail(string email);

        Task<Booking> ReserveTickets(string orderId);

        Task<Booking> PayWithBonusCard(string orderId);

        Task<PaymentInitData> StartPayment(string orderId, string email);

        Task<PaymentStatusData> GetPaymentStatus(string orderId);

        Task<OrderStatusData> GetOrderStatus(string orderId);

        Task<Booking> GetBookingForOrder(string orderId);

        /// <summary>
        /// Reports the cancellation outcome as a bool, unlike CancelBooking, which returns a plain
        /// Task.
        /// </summary>
        Task<bool> CancelOrder(string orderId);

        Task<List<BonusCardRechargeItem>> FetchBonusCardRechargeItems();

        /// <summary>
        /// Recharge and booking redemption return PaymentInitData, like StartPayment, while
        /// RedeemWithBonusCard returns a Booking, like PayWithBonusCard.
        /// </summary>
        Task<PaymentInitData> RechargeBonusCard(string rechargeItemId);
        Task<PaymentInitData> StartBookingRedemption(string bookingId);
        Task<Booking> RedeemWithBonusCard(string bookingId);

        /// <summary>
        /// Pages through notifications by DataRange and takes a priority like FetchBookings.
        /// </summary>
        Task<NotificationsResponse> FetchNotifications(DataRange range, RequestPriority priority);

        /// <summary>
        /// Notifications are addressed by int ids for both marking as read and deleting.
        /// </summary>
        Task MarkNotificationsAsRead(IEnumerable<int> ids);

        Task DeleteNotifications(IEnumerable<int> ids);
        string GetPricelistUrl(string cinemaId);
    }
}
