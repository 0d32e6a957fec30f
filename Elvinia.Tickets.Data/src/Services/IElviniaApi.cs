/*
 * Declares the HTTP contract of the ticketing backend as a Refit interface, and Refit builds the
 * implementation at runtime. Each method binds one verb and route. Refit sends a [Body] argument
 * as JSON, fills {placeholders} from parameters of the same name or alias, and turns the remaining
 * parameters into query-string values. The methods cover sign-in and account, favourites and
 * watchlist, catalogue queries for movies, events, cinemas and sessions, an order and payment
 * sequence keyed by order id, and push notifications. Refit raises non-success responses as an
 * ApiException instead of returning them.
 */
using Refit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Requests;

namespace Elvinia.Tickets.Data.Services
{
    /// <summary>
    /// Set on the interface, so it applies to every method. The methods typed HttpContent still
    /// send it, but they read the raw body instead of JSON.
    /// </summary>
    [Headers("Accept: application/json")]
    public interface IElviniaApi
    {
        /// <summary>
        /// SignIn, the Facebook and Apple logins and RefreshAuthToken all deserialize into the same
        /// SignInResponse type.
        /// </summary>
        [Post("/api/v1/users/auth")]
        Task<SignInResponse> SignIn([Body] SignInRequestData signInRequestData);

        [Post("/api/v2/users/facebook-login")]
        Task<SignInResponse> LoginWithFacebook([Body] FacebookLoginRequestData facebookLoginRequestData);

        [Post("/api/v2/users/signinwithapple")]
        Task<SignInResponse> SignInWithApple([Body] AppleSignInRequestData appleSignInRequestData);

        /// <summary>
        /// Returns no body, so the only sign of success is that no ApiException is thrown.
        /// </summary>
        [Post("/api/v1/users")]
        Task CreateUser([Body] SignUpRequestData signUpRequestData);

        /// <summary>
        /// The header names only the Bearer scheme, so the token has to be supplied by the client's
        /// configuration at call time. The route names no user, so the user to delete can only come
        /// from that token.
        /// </summary>
        [Delete("/api/v1/users")]
        [Headers("Authorization: Bearer")]
        Task DeleteUser();

        /// <summary>
        /// Needs both a bearer token in the header and the refresh data in the JSON body.
        /// </summary>
        [Post("/api/v1/users/auth/refresh-token")]
        [Headers("Authorization: Bearer")]
        Task<SignInResponse> RefreshAuthToken([Body] RefreshTokenRequestData refreshTokenRequestData);

        [Get("/api/v1/users/balance")]
        [Headers("Authorization: Bearer")]
        Task<BonusBalance> FetchBonusBalance();


        /// <summary>
        /// Typed HttpContent, so Refit hands back the unread response content and the caller has to
        /// read the pass data itself.
        /// </summary>
        [Get("/api/v1/apple-wallet/create-pass-by-user")]
        [Headers("Authorization: Bearer")]
        Task<HttpContent> LoadBonusCardWalletPackage();

        [Get("/api/v1/users/rewards")]
        Task<List<LoyaltyReward>> FetchLoyaltyRewards();


        [Get("/api/v1/users/favorites/genres")]
        [Headers("Authorization: Bearer")]
        Task<List<FavoriteGenre>> FetchFavoriteGenres();

        /// <summary>
        /// Posts the whole genre list and gets no content back. FetchFavoriteGenres is the call
        /// that reads the stored list.
        /// </summary>
        [Post("/api/v1/users/favorites/genres")]
        [Headers("Authorization: Bearer")]
        Task SaveFavoriteGenres([Body] List<FavoriteGenre> genres);

        [Get("/api/v1/users/favorites/cinemas")]
        [Headers("Authorization: Bearer")]
        Task<List<FavoriteCinema>> FetchFavoriteCinemas();

        [Get("/api/v1/localityROU")]
        Task<Locality> FetchLocality();


        /// <summary>
        /// The placeholder sits inside the fixed query string, and Refit substitutes it there. For
        /// example, "AB" gives /api/v1/cityROU?judet=AB.
        /// </summary>
        [Get("/api/v1/cityROU?judet={localityCode}")]
        Task<City> FetchCity([AliasAs("localityCode")] string localityCode);


        [Post("/api/v1/users/favorites/cinemas")]
        [Headers("Authorization: Bearer")]
        Task SaveFavoriteCinemas([Body] List<FavoriteCinema> cinemas);

        /// <summary>
        /// Takes the id from the path and deserializes the reply as a Watchlist, the same type
        /// FetchWatchlist returns.
        /// </summary>
        [Post("/api/v1/users/watchlist/movie/{movieId}")]
        [Headers("Authorization: Bearer")]
        Task<Watchlist> AddMovieToWatchlist([AliasAs("movieId")] string movieId);

        [Post("/api/v1/users/watchlist/event/{eventId}")]
        [Headers("Authorization: Bearer")]
        Task<Watchlist> AddEventToWatchlist([AliasAs("eventId")] string eventId);

        /// <summary>
        /// A DELETE that carries a JSON body. The route holds no item id, so the items to remove
        /// are named only by this list.
        /// </summary>
        [Delete("/api/v1/users/watchlist")]
        [Headers("Authorization: Bearer")]
        Task<Watchlist> DeleteWatchlistItems([Body] List<WatchlistItemForDeletion> items);

        [Get("/api/v1/users/watchlist")]
        [Headers("Authorization: Bearer")]
        Task<Watchlist> FetchWatchlist();

        [Get("/api/v1/information/legal-info")]
        Task<List<Document>> FetchLegalInfoDocuments();

        [Get("/api/v1/information/contact-help")]
        Task<ContactInfo> FetchContactAndHelpInfo();

        [Get("/api/v1/information/feedback")]
        Task<ContactInfo> FetchFeedbackInfo();

        /// <summary>
        /// Deserialized straight into an ObservableCollection, where the other list endpoints in
        /// this interface use a List.
        /// </summary>
        [Get("/api/v1/users/bookings")]
        [Headers("Authorization: Bearer")]
        Task<ObservableCollection<Booking>> FetchBookings();

        /// <summary>
        /// The parameters have no AliasAs, so Refit binds them to {cinemaId} and {bookingNumber} by
        /// their own names. Renaming either parameter would break the route.
        /// </summary>
        [Get("/api/v1/users/bookings/cancel/{cinemaId}/{bookingNumber}")]
        [Headers("Authorization: Bearer")]
        Task CancelBooking(string cinemaId, string bookingNumber);

        /// <summary>
        /// The two LoadWalletPackage overloads are told apart by argument count. Two strings
        /// address a pass by cinema and booking code. One string addresses it by order id on a
        /// different route.
        /// </summary>
        [Get("/api/v1/apple-wallet/create-pass/{cinemaId}/{bookingCode}")]
        [Headers("Authorization: Bearer")]
        Task<HttpContent> LoadWalletPackage(string cinemaId, string bookingCode);

        [Get("/api/v1/apple-wallet/create-pass-by-order-id/{orderId}")]
        [Headers("Authorization: Bearer")]
        Task<HttpContent> LoadWalletPackage([AliasAs("orderId")] string orderId);


        /// <summary>
        /// The v1 form of FetchMovies returns MovieCorporate, while the v2 form returns Movie. The
        /// fixed order[title]=ASC stays in the route and the extra values are appended after it.
        /// For example, location 3 gives ?order[title]=ASC&amp;location=3 plus the date.
        /// </summary>
        [Obsolete]
        [Get("/api/v1/movies?order[title]=ASC")]
        [Headers("Authorization: Bearer")]
        Task<List<MovieCorporate>> FetchMoviesObsolete([AliasAs("location")] int? locationId, [AliasAs("date")] DateTime? date);

        /// <summary>
        /// Same query shape as the obsolete v1 listing, but on the v2 route with Movie results.
        /// </summary>
        [Get("/api/v2/movies?order[title]=ASC")]
        [Headers("Authorization: Bearer")]
        Task<List<Movie>> FetchMovies([AliasAs("location")] int? locationId, [AliasAs("date")] DateTime? date);

        /// <summary>
        /// Sorts through two fixed order keys, opening date first and then title.
        /// </summary>
        [Obsolete]
        [Get("/api/v1/movies/coming-soon?order[openingDate]=ASC&order[title]=ASC")]
        [Headers("Authorization: Bearer")]
        Task<List<MovieCorporate>> FetchMoviesUpcoming([AliasAs("location")] int? locationId, [AliasAs("date")] DateTime? date);

        [Obsolete]
        [Get("/api/v1/movies/top?order[title]=ASC")]
        [Headers("Authorization: Bearer")]
        Task<List<MovieCorporate>> FetchMoviesTopObsolete([AliasAs("location")] int? locationId, [AliasAs("date")] DateTime? date);

        /// <summary>
        /// v2 counterpart of FetchMoviesTopObsolete, with the same parameters and Movie results.
        /// </summary>
        [Get("/api/v2/movies/top?order[title]=ASC")]
        [Headers("Authorization: Bearer")]
        Task<List<Movie>> FetchMoviesTop([AliasAs("location")] int? locationId, [AliasAs("date")] DateTime? date);

        [Get("/api/v1/events")]
        [Headers("Authorization: Bearer")]
        Task<List<Event>> FetchEvents([AliasAs("location")] int? locationId, [AliasAs("date")] DateTime? date);

        /// <summary>
        /// The query key here is locationId, not location as on the movie and event lists, so the
        /// alias has to stay as written for this endpoint.
        /// </summary>
        [Get("/api/v1/cinemas/with-movies?order[title]=ASC")]
        [Headers("Authorization: Bearer")]
        Task<List<CinemaMovies>> FetchCinemasWithMovies([AliasAs("locationId")] int? locationId, [AliasAs("date")] DateTime? date);

        [Get("/api/v1/users")]
        [Headers("Authorization: Bearer")]
        Task<User> GetUser();

        /// <summary>
        /// UpdateInfoServices and UpdatePersonalData both PATCH /api/v1/users. Only the body type
        /// and the response type differ between them.
        /// </summary>
        [Patch("/api/v1/users")]
        [Headers("Authorization: Bearer")]
        Task<UpdateInfoServicesRequestData> UpdateInfoServices([Body] UpdateInfoServicesRequestData updateInfoServicesRequestData);

        [Patch("/api/v1/users")]
        [Headers("Authorization: Bearer")]
        Task<UserPersonalInfo> UpdatePersonalData([Body] UpdatePersonalDataRequestData updatePersonalDataRequestData);

        [Post("/api/v1/users/change-password")]
        [Headers("Authorization: Bearer")]
        Task ChangePassword([Body] ChangePasswordRequestData changePasswordRequestData);

        /// <summary>
        /// Both the platform id and the device token go into the path, and the request has no body.
        /// </summary>
        [Post("/api/v1/pushes/device/{platformId}/{token}")]
        [Headers("Authorization: Bearer")]
        Task<PushNotificationSubscription> SubscribeToPushNotifications([AliasAs("platformId")] string platformId, [AliasAs("token")] string token);

        /// <summary>
        /// The subscription id and the new token are both path segments, and nothing comes back.
        /// </summary>
        [Post("/api/v1/pushes/device/update/{id}/{token}")]
        [Headers("Authorization: Bearer")]
        Task UpdateSubscriptionToPushNotifications([AliasAs("id")] string id, [AliasAs("token")] string token);

        [Delete("/api/v1/pushes/device/{id}")]
        [Headers("Authorization: Bearer")]
        Task UnsubscribeFromPushNotifications([AliasAs("id")] string id);

        [Get("/api/v1/movies/{id}")]
        [Headers("Authorization: Bearer")]
        Task<MovieDetails> FetchMovie([AliasAs("id")] string id);

        [Get("/api/v1/events/{id}")]
        [Headers("Authorization: Bearer")]
        Task<Event> FetchEvent([AliasAs("id")] string id);

        [Get("/api/v1/cinemas/{id}")]
        [Headers("Authorization: Bearer")]
        Task<FavoriteCinema> FetchCinema([AliasAs("id")] string id);

        /// <summary>
        /// filters has no attribute, so Refit expands its key/value pairs into the query string
        /// next to location and date. The movie id fills {corporateId} through its alias.
        /// </summary>
        [Obsolete]
        [Get("/api/v1/movies/grouped-by-corporate-id/{corporateId}/sessions")]
        [Headers("Authorization: Bearer")]
        Task<List<DateSessions>> FetchMovieSessionsObsolete(
            [AliasAs("location")] int? locationId,
            [AliasAs("date")] DateTime? date,
            [AliasAs("corporateId")] string movieId,
            Dictionary<string, object> filters);

        /// <summary>
        /// Same query shape as the obsolete form, but the movie id fills {id} on the v2 route.
        /// </summary>
        [Get("/api/v2/movies/{id}/sessions")]
        [Headers("Authorization: Bearer")]
        Task<List<DateSessions>> FetchMovieSessions(
            [AliasAs("location")] int? locationId,
            [AliasAs("date")] DateTime? date,
            [AliasAs("id")] string movieId,
            Dictionary<string, object> filters);

        /// <summary>
        /// The date goes to the query and the cinema id fills the path.
        /// </summary>
        [Get("/api/v1/cinemas/{id}/movies")]
        Task<List<MovieSessions>> FetchCinemaSessions(
                [AliasAs("date")] DateTime? date,
                [AliasAs("id")] string cinemaId);

        /// <summary>
        /// The event id fills the path and the date is sent as a query value.
        /// </summary>
        [Get("/api/v2/events/{id}/movies")]
        Task<List<MovieDetails>> FetchEventMovies([AliasAs("id")] string eventId, [AliasAs("date")] DateTime? date);

        /// <summary>
        /// Two path ids, event then movie, with the date added as a query value.
        /// </summary>
        [Get("/api/v2/events/{id}/movies/{movieId}/sessions")]
        [Headers("Authorization: Bearer")]
        Task<List<EventSessions>> FetchEventSessions([AliasAs("id")] string eventId, [AliasAs("movieId")] string movieId, [AliasAs("date")] DateTime? date);

        [Get("/api/v1/sessions/{id}")]
        [Headers("Authorization: Bearer")]
        Task<SessionDetails> FetchSession([AliasAs("id")] string id);

        /// <summary>
        /// The only method here that deserializes into an array rather than a list.
        /// </summary>
        [Get("/api/v1/restrictions")]
        [Headers("Authorization: Bearer")]
        Task<Restrictions[]> FetchRestrictions();

        /// <summary>
        /// Sends only an upper bound, as "to". This call has no lower bound or paging parameter.
        /// </summary>
        [Get("/api/v1/users/balance/transactions")]
        [Headers("Authorization: Bearer")]
        Task<List<HistoryItem>> FetchHistory([AliasAs("to")] DateTime? dateTo);

        [Get("/api/v1/movies/filters/list")]
        Task<SearchFiltersResponse> FetchFilters();

        /// <summary>
        /// date is a string here, so the caller decides its format. Date and location go into the
        /// query, and SearchRequestData is the JSON body.
        /// </summary>
        [Post("/api/v1/movies/search/advanced")]
        Task<List<MovieDetails>> Search(
            [AliasAs("date")] string date, [AliasAs("location")] int? locationId,
            [Body] SearchRequestData filters);

        [Get("/api/v1/genres")]
        Task<List<Genre>> FetchGenres();

        [Get("/api/v1/locations")]
        Task<List<LocationCinema>> FetchLocations();

        /// <summary>
        /// The aliases differ between versions: v1 sends the movie as corporateFilmId, while v2
        /// sends it as id. Both versions send the two bool? flags as comingSoon and top.
        /// </summary>
        [Obsolete]
        [Get("/api/v1/sessions/filters/dates/list")]
        Task<List<DateTimeOffset>> FetchAvailableSessionDatesObsolete([AliasAs("location")] int? locationId, [AliasAs("corporateFilmId")] string movieId,
            [AliasAs("cinemaId")] string cinemaId, [AliasAs("comingSoon")] bool? isComingSoon, [AliasAs("top")] bool? isTopMovies);

        [Get("/api/v2/movies/filters/dates/list")]
        Task<List<DateTimeOffset>> FetchAvailableSessionDates([AliasAs("location")] int? locationId, [AliasAs("id")] string movieId,
            [AliasAs("cinemaId")] string cinemaId, [AliasAs("comingSoon")] bool? isComingSoon, [AliasAs("top")] bool? isTopMovies);

        /// <summary>
        /// isComingSoon is a plain bool, so comingSoon always appears in the query, even when it is
        /// false.
        /// </summary>
        [Obsolete]
        [Get("/api/v1/movies/filters/months/list")]
        Task<List<DateTimeOffset>> FetchAvailableMovieMonthsObsolete(
                [AliasAs("corporateFilmId")] string movieId,
                [AliasAs("comingSoon")] bool isComingSoon);

        /// <summary>
        /// v2 form with the movie sent as id. Like the v1 form, its comingSoon value is always
        /// sent.
        /// </summary>
        [Get("/api/v2/movies/filters/months/list")]
        Task<List<DateTimeOffset>> FetchAvailableMovieMonths([AliasAs("id")] string movieId, [AliasAs("comingSoon")] bool isComingSoon);

        [Get("/api/v1/events/filters/months/list")]
        Task<List<DateTimeOffset>> FetchAvailableEventMonths();

        [Get("/api/v1/cinemas")]
        Task<List<FavoriteCinema>> FetchCinemas();

        [Post("/api/v1/users/reset-password")]
        Task ResetPassword([Body] ResetPasswordRequestData resetPasswordRequestData);

        /// <summary>
        /// Both ids fill the path, cinema first and then session.
        /// </summary>
        [Get("/api/v1/seat-plan/{cinemaId}/{sessionId}")]
        [Headers("Authorization: Bearer")]
        Task<SeatPlan> FetchSeatPlan([AliasAs("cinemaId")] string cinemaId, [AliasAs("sessionId")] string sessionId);

        [Get("/api/v1/cinemas/{cinemaId}/sessions/{sessionId}/area-categories")]
        Task<List<CinemaAreaCategory>> FetchAreaCategories([AliasAs("cinemaId")] string cinemaId, [AliasAs("sessionId")] string sessionId);

        /// <summary>
        /// The calls that follow all address /orders/{orderId} and need an order id. CreateOrder is
        /// the only method here that posts to /orders.
        /// </summary>
        [Post("/api/v1/orders")]
        [Headers("Authorization: Bearer")]
        Task<Order> CreateOrder([Body] OrderRequestData orderRequestData);

        /// <summary>
        /// Needs both the order id and the session id in the path, with the chosen tickets in the
        /// JSON body.
        /// </summary>
        [Post("/api/v1/orders/{orderId}/sessions/{sessionId}/tickets-on-server")]
        [Headers("Authorization: Bearer")]
        Task<SelectedSeatsResponse> SelectSeats([AliasAs("orderId")] string orderId, [AliasAs("sessionId")] string sessionId, [Body] OrderTicketsRequestData orderTicketsRequestData);

        [Post("/api/v1/users/validate-email")]
        Task<ResultResponse> ValidateEmail([Body] ValidateEmailRequestData validateEmailRequestData);

        [Post("/api/v1/orders/{orderId}/payment/reserveTickets")]
        [Headers("Authorization: Bearer")]
        Task<Booking> ReserveTickets([AliasAs("orderId")] string orderId);

        [Post("/api/v1/orders/{orderId}/payment/with-bonus-card")]
        [Headers("Authorization: Bearer")]
        Task<Booking> PayWithBonusCard([AliasAs("orderId")] string orderId);

        /// <summary>
        /// email has no placeholder in the route, so it is sent as a query value while the order id
        /// fills the path.
        /// </summary>
        [Post("/api/v1/orders/{orderId}/payment/start")]
        [Headers("Authorization: Bearer")]
        Task<PaymentInitData> StartPayment([AliasAs("orderId")] string orderId, [AliasAs("email")] string email);

        /// <summary>
        /// The order has three read routes: payment/status returns PaymentStatusData,
        /// payment/status-final returns OrderStatusData, and payment/tickets returns the Booking.
        /// </summary>
        [Get("/api/v1/orders/{orderId}/payment/status")]
        [Headers("Authorization: Bearer")]
        Task<PaymentStatusData> GetPaymentStatus([AliasAs("orderId")] string orderId);

        [Get("/api/v1/orders/{orderId}/payment/status-final")]
        [Headers("Authorization: Bearer")]
        Task<OrderStatusData> GetOrderStatus([AliasAs("orderId")] string orderId);

        [Get("/api/v1/orders/{orderId}/payment/tickets")]
        [Headers("Authorization: Bearer")]
        Task<Booking> GetBookingForOrder([AliasAs("orderId")] string orderId);

        /// <summary>
        /// The reply body is deserialized as a bool. A failing status still throws an ApiException
        /// instead of yielding false.
        /// </summary>
        [Delete("/api/v1/orders/{orderId}")]
        [Headers("Authorization: Bearer")]
        Task<bool> CancelOrder([AliasAs("orderId")] string orderId);

        [Get("/api/v1/users/balance/concessions")]
        [Headers("Authorization: Bearer")]
        Task<List<BonusCardRechargeItem>> FetchBonusCardRechargeItems();

        /// <summary>
        /// Returns PaymentInitData, the same type that StartPayment and StartBookingRedemption
        /// return.
        /// </summary>
        [Post("/api/v1/users/balance/concessions")]
        [Headers("Authorization: Bearer")]
        Task<PaymentInitData> RechargeBonusCard([Body] RechargeBonusCardRequestData rechargeBonusCardRequestData);

        [Post("/api/v1/users/bookings/{bookingId}/payment")]
        [Headers("Authorization: Bearer")]
        Task<PaymentInitData> StartBookingRedemption([AliasAs("bookingId")] string bookingId);

        /// <summary>
        /// The bonus-card routes for bookings and for orders both return a Booking, where the
        /// card-payment starts return PaymentInitData.
        /// </summary>
        [Post("/api/v1/users/bookings/{bookingId}/payment-with-bonus-card")]
        [Headers("Authorization: Bearer")]
        Task<Booking> RedeemWithBonusCard([AliasAs("bookingId")] string bookingId);

        /// <summary>
        /// offset and count are plain ints, so both are always sent. For example, offset 20 and
        /// count 10 give ?offset=20&amp;count=10.
        /// </summary>
        [Get("/api/v1/pushes/get-all")]
        [Headers("Authorization: Bearer")]
        Task<NotificationsResponse> FetchNotifications([AliasAs("offset")] int offset, [AliasAs("count")] int count);

        /// <summary>
        /// Delete and mark-as-read both post a JSON array of notification ids and return no
        /// content.
        /// </summary>
        [Post("/api/v1/pushes/delete")]
        [Headers("Authorization: Bearer")]
        Task DeleteNotifications([Body] List<int> ids);

        [Post("/api/v1/pushes/mark-push-as-read")]
        [Headers("Authorization: Bearer")]
        Task MarkNotificationsAsRead([Body] List<int> ids);

        /// <summary>
        /// The /users/movies routes take a cinemaId where the catalogue queries take a location id.
        /// </summary>
        [Obsolete]
        [Get("/api/v1/users/movies/top?order[title]=ASC")]
        [Headers("Authorization: Bearer")]
        Task<List<MovieSessions>> FavoriteMoviesTopObsolete([AliasAs("cinemaId")] string cinemaId, [AliasAs("date")] DateTime? date);

        [Get("/api/v1/users/movies/top?order[title]=ASC")]
        [Headers("Authorization: Bearer")]
        Task<List<MovieSessions>> FavoriteMoviesTop([AliasAs("cinemaId")] string cinemaId, [AliasAs("date")] DateTime? date);

        [Get("/api/v1/users/movies/sessions/available")]
        [Headers("Authorization: Bearer")]
        Task<List<DateTimeOffset>> FavoriteAvailableSessionDatesObsolete([AliasAs("movieId")] string movieId, [AliasAs("cinemaId")] string cinemaId, [AliasAs("comingSoon")] bool? isComingSoon, [AliasAs("top")] bool? isTopMovies);

        [Get("/api/v1/users/movies/sessions/available")]
        [Headers("Authorization: Bearer")]
        Task<List<DateTimeOffset>> FavoriteAvailableSessionDates([AliasAs("movieId")] string movieId, [AliasAs("cinemaId")] string cinemaId, [AliasAs("comingSoon")] bool? isComingSoon, [AliasAs("top")] bool? isTopMovies);

        /// <summary>
        /// The cinema is sent under the query key "cinema" here, not "cinemaId". Date and cinema go
        /// into the query, and the filter is the JSON body.
        /// </summary>
        [Post("/api/v1/users/movies/search")]
        [Headers("Authorization: Bearer")]
        Task<List<MovieDetails>> SearchFavorites(
                      [AliasAs("date")] string date,
                      [AliasAs("cinema")] string cinemaId,
                      [Body] SearchRequestData searchFilter);

        /// <summary>
        /// filters is expanded into the query string as in FetchMovieSessionsObsolete. The movie id
        /// fills {corporateId}.
        /// </summary>
        [Obsolete]
        [Get("/api/v1/users/movies/grouped-by-corporate-id/{corporateId}/sessions")]
        [Headers("Authorization: Bearer")]
        Task<List<DateSessions>> FavoritehMovieSessionsObsolete(
            [AliasAs("cinemaId")] string cinemaId,
            [AliasAs("date")] DateTime? date,
            [AliasAs("corporateId")] string movieId,
            Dictionary<string, object> filters);

        /// <summary>
        /// The movie id fills {movieId}. cinemaId, date and the filters dictionary all go to the
        /// query.
        /// </summary>
        [Get("/api/v1/users/movies/{movieId}/sessions")]
        [Headers("Authorization: Bearer")]
        Task<List<DateSessions>> FavoriteMovieSessions(
            [AliasAs("cinemaId")] string cinemaId,
            [AliasAs("date")] DateTime? date,
            [AliasAs("movieId")] string movieId,
            Dictionary<string, object> filters);

        /// <summary>
        /// Sends the cinema under the key "cinema", like SearchFavorites.
        /// </summary>
        [Get("/api/v1/users/movies/events")]
        [Headers("Authorization: Bearer")]
        Task<List<Event>> FavoriteEvents([AliasAs("cinema")] string cinemaId, [AliasAs("date")] DateTime? date);

        [Get("/api/v1/users/movies/upcomming")]
        [Obsolete]
        [Headers("Authorization: Bearer")]
        Task<List<MovieCorporate>> FavoriteMoviesUpcoming(
            [AliasAs("cinemaId")] string cinemaId,
            [AliasAs("date")] DateTime? date);

        /// <summary>
        /// Cinema and date both go to the query, and the reply groups movies under cinemas as
        /// CinemaMovies.
        /// </summary>
        [Get("/api/v1/users/movies/cinemas-with-movies")]
        [Headers("Authorization: Bearer")]
        Task<List<CinemaMovies>> FavoriteCinemasWithMovies(
            [AliasAs("cinemaId")] string cinemaId,
            [AliasAs("date")] DateTime? date);

        /// <summary>
        /// The obsolete favourite list yields MovieCorporate, while FavoriteMovies yields Movie.
        /// </summary>
        [Obsolete]
        [Get("/api/v1/users/movies/favorite/obsolete")]
        [Headers("Authorization: Bearer")]
        Task<List<MovieCorporate>> FavoriteMoviesObsolete(
            [AliasAs("cinemaId")] string cinemaId,
            [AliasAs("date")] DateTime? date);

        /// <summary>
        /// Cinema and date are sent as query values, and the reply is a list of Movie.
        /// </summary>
        [Get("/api/v1/users/movies/favorite")]
        [Headers("Authorization: Bearer")]
        Task<List<Movie>> FavoriteMovies(
            [AliasAs("cinemaId")] string cinemaId,
            [AliasAs("date")] DateTime? date);
    }
}
