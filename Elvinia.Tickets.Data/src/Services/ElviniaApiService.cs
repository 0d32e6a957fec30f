/*
 * Wraps a Refit-generated client for the ticketing backend. Each public method builds a request
 * object where needed and calls the typed API through ExecuteApiMethod or ExecuteVoidApiMethod,
 * sometimes reshaping the result by sorting, projecting or filling in missing entities. Two lazily
 * created API instances share one Refit configuration and differ only in the request priority
 * their message handler carries; GetApi chooses between them. Every API call passes through
 * ExecuteApiMethod, which defers to a data simulator when it is enabled and otherwise runs the
 * optional retry policy. On an Unauthorized error it refreshes the stored token once under a
 * static semaphore and repeats the call.
 */
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Helpers;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Models.Requests;
using Elvinia.Tickets.Data.Services.Primitives;
using Elvinia.Tickets.Data.SharedPreferences;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Polly;
using Refit;
using ApiException = Elvinia.Tickets.Data.Exceptions.ApiException;
using BaseTools.Core.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Elvinia.Tickets.Data.Services
{
    /// <summary>
    /// Token state lives in SecureSettings rather than in this instance, so the handlers' token
    /// delegates and the refresh logic always read the stored values. Changing BaseAddress replaces
    /// both lazy API instances.
    /// </summary>
    public class ElviniaApiService : ApiService, IElviniaApiService
    {
        /// <summary>
        /// Number of retries after the first attempt when the retry policy is applied. With the
        /// 2^attempt backoff in ExecuteApiMethodWithPolicy the waits are 2, 4 and 8 seconds, so a
        /// call that keeps failing makes four attempts spread over about 14 seconds plus the
        /// request time.
        /// </summary>
        private const int MaxRetryCountForRequest = 3;
        /// <summary>
        /// Status codes that the retry policy treats as transient. An ApiException with any other
        /// HTTP code, or with no code, fails on the first attempt unless its ErrorKind is
        /// NoInternetConnection.
        /// </summary>
        private static readonly HttpStatusCode[] RecoverableHttpStatusCodes = new[]
        {
            HttpStatusCode.RequestTimeout,
            HttpStatusCode.BadGateway,
            HttpStatusCode.ServiceUnavailable,
            HttpStatusCode.GatewayTimeout,
        };

        /// <summary>
        /// The setter pushes the new address into the service config and drops the clients already
        /// created. Clients created later read BaseAddress in CreateApi, so both paths stay in
        /// step.
        /// </summary>
        public Uri BaseAddress
        {
            get => _baseAddress;
            set
            {
                _baseAddress = value;
                _serviceConfig.BaseAddress = value;
                // An HttpClient cannot change its address after its first request, so the clients
                // are rebuilt lazily with the new address.
                _httpClientsCollection.Clear();
                // Replaces both Lazy fields with fresh ones, so the next BackgroundApi or
                // UserInitiatedApi access builds a new HttpClient with the new address. Code
                // already holding one of the old API objects keeps using the old client.
                _recreateApis?.Invoke();
            }
        }
        /// <summary>
        /// Passed to the handlers as a delegate rather than as a value, so the handler sees the
        /// value current when it calls the delegate. Changing the language therefore needs no
        /// client rebuild.
        /// </summary>
        public string AcceptLanguage { get; set; }

        /// <summary>
        /// Every HttpClient built by CreateApi is added here; in this class the list is only
        /// appended to and emptied by the BaseAddress setter.
        /// </summary>
        private readonly List<HttpClient> _httpClientsCollection = new List<HttpClient>();

        /// <summary>
        /// Passed to InvokeApiMethod on every call. Its BaseAddress is kept equal to the property
        /// by the constructor and by the setter.
        /// </summary>
        private readonly RestServiceConfig _serviceConfig;
        /// <summary>
        /// Lazy so that no HttpClient or handler chain exists until a method first needs that
        /// priority. CreateApis replaces the whole Lazy, never its value.
        /// </summary>
        private Lazy<IElviniaApi> _backgroundApi;
        private Lazy<IElviniaApi> _userInitiatedApi;
        /// <summary>
        /// Holds the constructor-local CreateApis, together with the refitSettings it captures, so
        /// the BaseAddress setter can rebuild both APIs after construction.
        /// </summary>
        private Action _recreateApis;

        public ElviniaApiService()
        {
            // BaseAddress reads _baseAddress, which its field initializer has already set before
            // the constructor body runs. The config therefore starts with the environment-variable
            // address or the default one.
            _serviceConfig = new RestServiceConfig
            {
                BaseAddress = BaseAddress,
            };

            // One settings object shared by both API instances. Enums travel as their string
            // names, and date strings are parsed as DateTimeOffset. DateTime values are converted
            // to UTC, and URL parameters go through the custom UrlParameterFormatter.
            var refitSettings = new RefitSettings
            {
                UrlParameterFormatter = new UrlParameterFormatter(),
                ContentSerializer = new NewtonsoftJsonContentSerializer(new JsonSerializerSettings
                {
                    Converters = { new StringEnumConverter() },
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                    DateParseHandling = DateParseHandling.DateTimeOffset,
                }),
            };

            // Runs only when a Lazy is first evaluated, so it reads BaseAddress at that moment
            // rather than when CreateApis ran. The false argument leaves the handler undisposed if
            // the HttpClient is disposed.
            IElviniaApi CreateApi(HttpMessageHandler messageHandler)
            {
                var httpClient = new HttpClient(messageHandler, false)
                {
                    BaseAddress = BaseAddress,
                };

                _httpClientsCollection.Add(httpClient);
                return RestService.For<IElviniaApi>(httpClient, refitSettings);
            }

            // Builds two handler chains that are identical except for the RequestPriority given to
            // PriorityHttpMessageHandler. The auth token is read from SecureSettings through a
            // delegate, so a token stored later by UpdateAuthToken reaches the handler without
            // recreating the clients.
            void CreateApis()
            {
                _backgroundApi = new Lazy<IElviniaApi>(() => CreateApi(new PriorityHttpMessageHandler(
                    new AuthenticatedHttpClientHandler(() => Elvinia.Tickets.Data.SharedPreferences.SecureSettings.AuthToken, () => AcceptLanguage),
                    RequestPriority.Background))
                );

                _userInitiatedApi = new Lazy<IElviniaApi>(() => CreateApi(new PriorityHttpMessageHandler(
                    new AuthenticatedHttpClientHandler(() => Elvinia.Tickets.Data.SharedPreferences.SecureSettings.AuthToken, () => AcceptLanguage),
                    RequestPriority.UserInitiated))
                );
            }

            // Called once here so both Lazy fields are never null, then stored for the BaseAddress
            // setter.
            CreateApis();
            _recreateApis = CreateApis;
        }

        /// <summary>
        /// The first access to either property creates its HttpClient; later accesses reuse it
        /// until BaseAddress changes.
        /// </summary>
        private IElviniaApi BackgroundApi => _backgroundApi.Value;
        private IElviniaApi UserInitiatedApi => _userInitiatedApi.Value;

        /// <summary>
        /// Static, so every instance of this service shares one gate. With a count of 1, only one
        /// token refresh runs at a time across the process.
        /// </summary>
        private static readonly SemaphoreSlim ApiRequestSemaphore = new SemaphoreSlim(1, 1);
        // The setting ELVINIA_API_ADDRESS (an environment variable) points the app at another server.
        private Uri _baseAddress = new Uri(Environment.GetEnvironmentVariable("ELVINIA_API_ADDRESS") ?? "https://app.tickets-backend.example/");

        #region Required info

        public string ImpressumInfoUrl => $"{BaseAddress}information/impressum";
        public string DeveloperInfoUrl => $"{BaseAddress}information/developer";
        public string BonusCardInfoUrl => $"{BaseAddress}information/bonus-card";
        public string B2BContactUrl => $"{BaseAddress}information/b2b";

        #endregion

        #region User

        /// <summary>
        /// Sends without retries and stores the returned token pair on success. A 403 API error
        /// becomes Login_AccountIsNotActivated, and a 400 credential-style error becomes
        /// Unauthorized. Anything else is rethrown unchanged. These conversions happen after
        /// ExecuteApiMethod has returned, so the new Unauthorized error never enters its
        /// token-refresh path.
        /// </summary>
        public async Task<SignInResponse> SignIn(string email, string password)
        {
            var request = new SignInRequestData()
            {
                Email = email,
                Password = password
            };

            try
            {
                var response = await ExecuteApiMethod(() => UserInitiatedApi.SignIn(request), ignoreRetryPolicy: true);
                // UpdateAuthToken ignores a null token, so a response without one leaves the
                // previous tokens in place.
                UpdateAuthToken(response.Token);
                return response;
            }
            catch (ApiException apiException)
            {
                // A null ApiError means no structured error body was available; the original
                // exception is then rethrown as is.
                if (apiException.ApiError != null)
                {
                    if (apiException.ApiError.Code == 403)
                    {
                        throw new ApiException(apiException.ApiError.Message, ErrorKind.Login_AccountIsNotActivated);
                    }

                    // Throws only for a matching 400 error; otherwise it returns, and the bare
                    // throw below rethrows the original exception with its stack trace kept.
                    ThrowIfIsWrongCredentialsError(apiException);
                }
                throw;
            }
        }

        /// <summary>
        /// Maps errors exactly as SignIn does. Unlike SignIn, it does not call UpdateAuthToken, so
        /// the returned tokens are not stored here.
        /// </summary>
        public async Task<SignInResponse> LoginWithFacebook(string accessToken)
        {
            var request = new FacebookLoginRequestData
            {
                AccessToken = accessToken,
            };

            try
            {
                return await ExecuteApiMethod(() => UserInitiatedApi.LoginWithFacebook(request), ignoreRetryPolicy: true);
            }
            catch (ApiException e)
            {
                if (e.ApiError != null)
                {
                    if (e.ApiError.Code == 403)
                    {
                        throw new ApiException(e.ApiError.Message, ErrorKind.Login_AccountIsNotActivated);
                    }

                    ThrowIfIsWrongCredentialsError(e);
                }
                throw;
            }
        }

        /// <summary>
        /// Same error mapping as SignIn, and likewise the returned tokens are not stored here.
        /// </summary>
        public async Task<SignInResponse> SignInWithApple(string appleUserId, string email)
        {
            var request = new AppleSignInRequestData
            {
                Email = email,
                AppleUserId = appleUserId,
            };

            try
            {
                return await ExecuteApiMethod(() => UserInitiatedApi.SignInWithApple(request), ignoreRetryPolicy: true);
            }
            catch (ApiException e)
            {
                if (e.ApiError != null)
                {
                    if (e.ApiError.Code == 403)
                    {
                        throw new ApiException(e.ApiError.Message, ErrorKind.Login_AccountIsNotActivated);
                    }

                    ThrowIfIsWrongCredentialsError(e);
                }
                throw;
            }
        }

        /// <summary>
        /// Returns normally unless the error has code 400 and its message starts with one of the
        /// two prefixes, ignoring case. A match is rethrown as Unauthorized with the original as
        /// inner exception. For example, code 400 with "invalid credentials. Retry" throws, while
        /// code 401 with the same message returns.
        /// </summary>
        private static void ThrowIfIsWrongCredentialsError(ApiException apiException)
        {
            if (apiException.ApiError == null)
            {
                return;
            }

            if (apiException.ApiError.Code == 400 && apiException.ApiError.Message != null)
            {
                if (apiException.ApiError.Message.StartsWith("Invalid credentials.", StringComparison.InvariantCultureIgnoreCase)
                    || apiException.ApiError.Message.StartsWith("Validation Failed", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Reassigning the parameter changes only the local reference; the caller's
                    // exception object is untouched.
                    apiException = new ApiException(apiException.ApiError.Message, ErrorKind.Unauthorized, apiException);
                    throw apiException;
                }
            }
        }

        /// <summary>
        /// Copies the User fields into the sign-up request, taking Gender from GenderText. No token
        /// is stored by this call.
        /// </summary>
        public Task CreateUser(User user)
        {
            var request = new SignUpRequestData
            {
                Address1 = user.Address1,
                WorkZipCode = user.WorkZipCode,
                ZipCode = user.ZipCode,
                City = user.City,
                LocalityName = user.LocalityName,
                DateOfBirth = user.DateOfBirth,
                Email = user.Email,
                FamilyClubAndChildrenActions = user.FamilyClubAndChildrenActions,
                FirstName = user.FirstName,
                Gender = user.GenderText,
                LastName = user.LastName,
                MobilePhone = user.MobilePhone,
                Opera = user.Opera,
                Password = user.Password,
                PreferredComplexList = user.PreferredComplexList,
                SendNewsletter = user.SendNewsletter,
                AppleUserId = user.AppleUserId,
            };

            // ExecuteVoidApiMethod defaults to no retry policy, so a failed sign-up is sent once.
            return ExecuteVoidApiMethod(() => UserInitiatedApi.CreateUser(request));
        }

        public Task DeleteUser()
        {
            return ExecuteVoidApiMethod(() => UserInitiatedApi.DeleteUser());
        }

        public Task<SignInResponse> RefreshAuthToken(string refreshToken)
        {
            var request = new RefreshTokenRequestData
            {
                RefreshToken = refreshToken,
            };
            // isRefreshRequest stops a rejected refresh from starting another refresh.
            // ExecuteApiMethod instead treats it as an expired session. The new tokens are stored
            // by the caller, not here.
            return ExecuteApiMethod(() => UserInitiatedApi.RefreshAuthToken(request), isRefreshRequest: true);
        }

        public Task<List<Document>> FetchLegalInfoDocuments()
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchLegalInfoDocuments());
        }

        public Task<ContactInfo> FetchContactAndHelpInfo()
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchContactAndHelpInfo());
        }

        public Task<ContactInfo> FetchFeedbackInfo()
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchFeedbackInfo());
        }

        public Task<BonusBalance> FetchBonusBalance()
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchBonusBalance());
        }

        /// <summary>
        /// Reads the whole response body into memory as a byte array before returning.
        /// </summary>
        public async Task<byte[]> LoadBonusCardWalletPackage()
        {
            return await ExecuteApiMethod(async () =>
            {
                var response = await UserInitiatedApi.LoadBonusCardWalletPackage();
                return await response.ReadAsByteArrayAsync();
            });
        }

        public Task<List<LoyaltyReward>> FetchLoyaltyRewards()
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchLoyaltyRewards());
        }

        public Task<List<FavoriteGenre>> FetchFavoriteGenres()
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchFavoriteGenres());
        }

        public Task SaveFavoriteGenres(List<FavoriteGenre> genres)
        {
            return ExecuteVoidApiMethod(() => UserInitiatedApi.SaveFavoriteGenres(genres));
        }

        public Task<List<FavoriteCinema>> FetchFavoriteCinemas()
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchFavoriteCinemas());
        }

        public Task<Locality> FetchLocality()
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchLocality());
        }

        public Task<City> FetchCity(string localityCode)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchCity(localityCode));
        }

        public Task SaveFavoriteCinemas(List<FavoriteCinema> cinemas)
        {
            return ExecuteVoidApiMethod(() => UserInitiatedApi.SaveFavoriteCinemas(cinemas));
        }

        /// <summary>
        /// The priority selects the background or user-initiated client. Bookings are copied into a
        /// new collection sorted ascending by SessionStartDate, and the stable sort keeps the
        /// backend order for equal start dates.
        /// </summary>
        public async Task<ObservableCollection<Booking>> FetchBookings(RequestPriority priority)
        {
            return new ObservableCollection<Booking>((await ExecuteApiMethod(() => GetApi(priority).FetchBookings())).OrderBy(b => b.SessionStartDate));
        }

        public async Task CancelBooking(Booking booking)
        {
            await ExecuteVoidApiMethod(() => UserInitiatedApi.CancelBooking(booking.CinemaId, booking.Id));
        }

        /// <summary>
        /// Identifies the booking by CinemaId and Code, whereas CancelBooking uses CinemaId and Id.
        /// </summary>
        public async Task<byte[]> LoadWalletPackage(Booking booking, RequestPriority priority)
        {
            return await ExecuteApiMethod(async () =>
            {
                var response = await GetApi(priority).LoadWalletPackage(booking.CinemaId, booking.Code);
                return await response.ReadAsByteArrayAsync();
            });
        }

        public async Task<byte[]> LoadWalletPackage(string orderId)
        {
            return await ExecuteApiMethod(async () =>
            {
                var response = await UserInitiatedApi.LoadWalletPackage(orderId);
                return await response.ReadAsByteArrayAsync();
            });
        }

        public Task<MovieDetails> FetchMovie(string id)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchMovie(id));
        }

        public string GetTrailerSharingLink(string movieCorporateId, MovieTrailer trailer)
        {
            var link = Path.Combine(BaseAddress.OriginalString, $"trailer/{movieCorporateId}/{trailer.TrailerKey}");

            return link;
        }

        public Task<Event> FetchEvent(string id)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchEvent(id));
        }

        public Task<FavoriteCinema> FetchCinema(string id)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchCinema(id));
        }

        public Task<SessionDetails> FetchSession(string id)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchSession(id));
        }

        public Task<Restrictions[]> FetchRestrictions()
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchRestrictions());
        }

        public Task<List<HistoryItem>> FetchHistory(DateTime? dateTo)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchHistory(dateTo));
        }

        public Task<List<Genre>> FetchGenres()
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchGenres());
        }

        public Task<List<LocationCinema>> FetchLocations()
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchLocations());
        }

        /// <summary>
        /// A false flag is sent as null, which Refit leaves out of the query, while true is sent as
        /// true. The server therefore never receives an explicit false for these two filters here.
        /// </summary>
        public Task<List<DateTimeOffset>> FetchAvailableSessionDates(int? locationId, string movieId, string cinemaId, bool isComingSoon, bool isTopMovies)
        {
            bool? isComingSoonNullable = null;
            if (isComingSoon)
            {
                isComingSoonNullable = true;
            }

            bool? isTopMoviesNullable = null;
            if (isTopMovies)
            {
                isTopMoviesNullable = true;
            }

            return ExecuteApiMethod(() => UserInitiatedApi.FetchAvailableSessionDatesObsolete(locationId, movieId, cinemaId, isComingSoonNullable, isTopMoviesNullable));
        }

        public Task<List<DateTimeOffset>> FetchAvailableMovieMonths(string movieId, bool isComingSoon)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchAvailableMovieMonthsObsolete(movieId, isComingSoon));
        }

        public Task<List<DateTimeOffset>> FetchAvailableEventMonths()
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchAvailableEventMonths());
        }

        public Task<List<FavoriteCinema>> FetchCinemas()
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchCinemas());
        }

        /// <summary>
        /// Keeps only each item's Master movie. A null response yields null rather than an empty
        /// list, and the same holds for the sibling movie list methods below.
        /// </summary>
        public async Task<List<Movie>> FetchMovies(int? locationId, DateTime? date)
        {
            return (await ExecuteApiMethod(() => UserInitiatedApi.FetchMoviesObsolete(locationId, date)))?.Select(it => it.Master).ToList();
        }

        public async Task<List<Movie>> FavoriteMovies(string cinemaId, DateTime? date)
        {
            return (await ExecuteApiMethod(() => UserInitiatedApi.FavoriteMoviesObsolete(cinemaId, date)))?.Select(it => it.Master).ToList();
        }

        public async Task<List<Movie>> FetchMoviesUpcoming(int? locationId, DateTime? date)
        {
            return (await ExecuteApiMethod(() => UserInitiatedApi.FetchMoviesUpcoming(locationId, date)))?.Select(it => it.Master).ToList();
        }

        public async Task<List<Movie>> FavoriteMoviesUpcoming(string cinemaId, DateTime? date)
        {
            return (await ExecuteApiMethod(() => UserInitiatedApi.FavoriteMoviesUpcoming(cinemaId, date)))?.Select(it => it.Master).ToList();
        }

        public async Task<List<Movie>> FetchMoviesTop(int? locationId, DateTime? date)
        {
            return (await ExecuteApiMethod(() => UserInitiatedApi.FetchMoviesTopObsolete(locationId, date)))?.Select(it => it.Master).ToList();
        }

        /// <summary>
        /// Builds new Movie objects with only five fields copied from each item; every other Movie
        /// property keeps its default value.
        /// </summary>
        public async Task<List<Movie>> FavoriteMoviesTop(string cinemaId, DateTime? date)
        {
            return (await ExecuteApiMethod(() => UserInitiatedApi.FavoriteMoviesTopObsolete(cinemaId, date)))?.Select(it => new Movie()
            {
                Id = it.Id,
                Title = it.Title,
                CorporateFilmId = it.CorporateFilmId,
                IsInWatchlist = it.IsInWatchlist,
                PosterImage = it.PosterImage
            }).ToList();
        }

        public Task<List<Event>> FetchEvents(int? locationId, DateTime? date)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchEvents(locationId, date));
        }

        public Task<List<Event>> FavoriteEvents(string cinemaId, DateTime? date)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FavoriteEvents(cinemaId, date));
        }

        public Task<List<CinemaMovies>> FetchCinemasWithMovies(int? locationId, DateTime? date)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchCinemasWithMovies(locationId, date));
        }

        public Task<List<CinemaMovies>> FavoriteCinemasWithMovies(string cinemaId, DateTime? date)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FavoriteCinemasWithMovies(cinemaId, date));
        }

        /// <summary>
        /// Null technology or version lists are sent as empty lists, and only their Name values are
        /// sent. Results are sorted by Title with the default string comparer, which is
        /// culture-sensitive.
        /// </summary>
        public async Task<List<MovieDetails>> SearchMovies(int? locationId, string date, SearchMovieParameters parameters)
        {
            var searchFilter = new SearchRequestData
            {
                Technologies = parameters.Technologies?.Select(i => i.Name)?.ToList() ?? new List<string>(),
                Versions = parameters.Versions?.Select(i => i.Name)?.ToList() ?? new List<string>(),
                Title = parameters.SearchTerm,
            };
            return (await ExecuteApiMethod(() => UserInitiatedApi.Search(date, locationId, searchFilter))).OrderBy(i => i.Title).ToList();
        }

        public async Task<List<MovieDetails>> FavoriteSearchMovies(string cinemaId, string date, SearchMovieParameters parameters)
        {
            var searchFilter = new SearchRequestData
            {
                Technologies = parameters.Technologies?.Select(i => i.Name)?.ToList() ?? new List<string>(),
                Versions = parameters.Versions?.Select(i => i.Name)?.ToList() ?? new List<string>(),
                Title = parameters.SearchTerm,
            };
            return (await ExecuteApiMethod(() => UserInitiatedApi.SearchFavorites(date, cinemaId, searchFilter))).OrderBy(i => i.Title).ToList();
        }

        public async Task<SearchFiltersResponse> FetchSearchFilters()
        {
            return await ExecuteApiMethod(() => UserInitiatedApi.FetchFilters());
        }

        public Task<User> GetUser()
        {
            return ExecuteApiMethod(() => UserInitiatedApi.GetUser());
        }

        public Task<UpdateInfoServicesRequestData> UpdateInfoServices(UpdateInfoServicesRequestData updateInfoServicesRequestData)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.UpdateInfoServices(updateInfoServicesRequestData));
        }

        public Task<UserPersonalInfo> UpdatePersonalData(UpdatePersonalDataRequestData updatePersonalDataRequestData)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.UpdatePersonalData(updatePersonalDataRequestData));
        }

        /// <summary>
        /// An Unauthorized status from the server first goes through the refresh path in
        /// ExecuteApiMethod. A 400 credential-style error, such as a wrong current password, is
        /// then reported as Unauthorized.
        /// </summary>
        public async Task ChangePassword(ChangePasswordRequestData changePasswordRequestData)
        {
            try
            {
                await ExecuteVoidApiMethod(() => UserInitiatedApi.ChangePassword(changePasswordRequestData));
            }
            catch (ApiException apiException)
            {
                ThrowIfIsWrongCredentialsError(apiException);
                throw;
            }
        }

        public Task ResetPassword(string email)
        {
            var requestData = new ResetPasswordRequestData
            {
                Email = email
            };
            return ExecuteVoidApiMethod(() => UserInitiatedApi.ResetPassword(requestData));
        }

        /// <summary>
        /// Materialised with ToList before the call, so the caller's sequence is enumerated exactly
        /// once.
        /// </summary>
        public async Task RemoveItemsFromWatchlist(IEnumerable<string> removedIds)
        {
            var removedData = removedIds.Select(id => new WatchlistItemForDeletion
            {
                Id = id
            }).ToList();

            await ExecuteVoidApiMethod(() => UserInitiatedApi.DeleteWatchlistItems(removedData));
        }

        /// <summary>
        /// The watchlist is reordered in place before it is returned, as in the two add methods
        /// below.
        /// </summary>
        public async Task<Watchlist> FetchWatchlist()
        {
            var response = await ExecuteApiMethod(() => UserInitiatedApi.FetchWatchlist());
            SanitizeBackendResponse(response);
            return response;
        }

        /// <summary>
        /// Mutates the watchlist: null entities are replaced by empty objects so later code can
        /// dereference Entity. Movies are sorted by the calendar date of StartDate, ignoring time
        /// of day and keeping backend order for equal dates. Events are sorted by StartDate with
        /// undated ones moved to the end.
        /// </summary>
        private void SanitizeBackendResponse(Watchlist watchlist)
        {
            foreach (var movie in watchlist.Movies)
            {
                if (movie.Entity == null)
                {
                    movie.Entity = new MovieDetails();
                }
            }
            watchlist.Movies = new ObservableCollection<MovieWatchlistItem>(watchlist.Movies.OrderBy(m => m.Entity?.StartDate.Date ?? DateTime.MaxValue));
            foreach (var e in watchlist.Events)
            {
                if (e.Entity == null)
                {
                    e.Entity = new Event();
                }
            }

            // Move events without start date to bottom
            var eventsWithoutStartDate = watchlist.Events.Where(e => e.Entity?.StartDate == null).ToList();
            // Undated events are taken out before sorting because ascending order on a nullable
            // date would put them first. They are added back below in their original relative
            // order. For example, A (no date), B (day 3) and C (day 1) end up as C, B, A.
            watchlist.Events.RemoveAll(e => eventsWithoutStartDate.Contains(e));
            // Assigning a new collection means anyone holding the old Events collection does not
            // see this ordering.
            watchlist.Events = new ObservableCollection<EventWatchlistItem>(watchlist.Events.OrderBy(e => e.Entity.StartDate));
            foreach (var e in eventsWithoutStartDate)
            {
                watchlist.Events.Add(e);
            }
        }

        public async Task<Watchlist> AddMovieToWatchlist(string movieId)
        {
            var response = await ExecuteApiMethod(() => UserInitiatedApi.AddMovieToWatchlist(movieId));
            SanitizeBackendResponse(response);
            return response;
        }

        public async Task<Watchlist> AddEventToWatchlist(string eventId)
        {
            var response = await ExecuteApiMethod(() => UserInitiatedApi.AddEventToWatchlist(eventId));
            SanitizeBackendResponse(response);
            return response;
        }

        public Task<PushNotificationSubscription> SubscribeToPushNotifications(string platformId, string token)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.SubscribeToPushNotifications(platformId, token));
        }

        public Task UpdateSubscriptionToPushNotifications(string id, string token)
        {
            return ExecuteVoidApiMethod(() => UserInitiatedApi.UpdateSubscriptionToPushNotifications(id, token));
        }

        public Task UnsubscribeFromPushNotifications(string id)
        {
            return ExecuteVoidApiMethod(() => UserInitiatedApi.UnsubscribeFromPushNotifications(id));
        }

        public string GetFileUrl(string path)
        {
            return GetFileUrlWithApi(BaseAddress.ToString(), path);
        }

        /// <summary>
        /// Each filter becomes its own indexed query key. For example, technologies 3D and IMAX
        /// produce filter[technology][0]=3D and filter[technology][1]=IMAX.
        /// </summary>
        public Task<List<DateSessions>> FetchMovieSessions(int? locationId, DateTime? date, string movieId, List<ExtendedFilterItem> technologies, List<ExtendedFilterItem> versions)
        {
            var query = new Dictionary<string, object>();
            AddExtendedFilterCollectionToQuery(query, "technology", technologies);
            AddExtendedFilterCollectionToQuery(query, "version", versions);
            return ExecuteApiMethod(() => UserInitiatedApi.FetchMovieSessionsObsolete(locationId, date, movieId, query));
        }

        public Task<List<DateSessions>> FavoriteMovieSessions(string cinemaId, DateTime? date, string movieId, List<ExtendedFilterItem> technologies, List<ExtendedFilterItem> versions)
        {
            var query = new Dictionary<string, object>();
            AddExtendedFilterCollectionToQuery(query, "technology", technologies);
            AddExtendedFilterCollectionToQuery(query, "version", versions);
            return ExecuteApiMethod(() => UserInitiatedApi.FavoritehMovieSessionsObsolete(cinemaId, date, movieId, query));
        }

        /// <summary>
        /// filters must not be null because Count is read directly; an empty list adds no keys.
        /// Names are escaped with Uri.EscapeDataString, so "Original Version" is stored as
        /// "Original%20Version".
        /// </summary>
        private static void AddExtendedFilterCollectionToQuery(Dictionary<string, object> query, string collectionName, List<ExtendedFilterItem> filters)
        {
            if (filters.Count <= 0)
            {
                return;
            }

            for (var i = 0; i < filters.Count; i++)
            {
                var filterItem = filters[i];
                var itemName = $"filter[{collectionName}][{i}]";
                query[itemName] = Uri.EscapeDataString(filterItem.Name);
            }
        }

        public Task<List<MovieSessions>> FetchCinemaSessions(DateTime? date, string cinemaId)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchCinemaSessions(date, cinemaId));
        }

        public Task<List<MovieSessions>> FetchCinemaMoviesTop(DateTime? date, string cinemaId)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FavoriteMoviesTopObsolete(cinemaId, date));
        }

        public Task<List<EventSessions>> FetchEventSessions(string eventId, string movieId, DateTime? date)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchEventSessions(eventId, movieId, date));
        }

        public Task<List<MovieDetails>> FetchEventMovies(string eventId, DateTime? date)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchEventMovies(eventId, date));
        }

        public Task<SeatPlan> FetchSeatPlan(string cinemaId, string sessionId)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchSeatPlan(cinemaId, sessionId));
        }

        /// <summary>
        /// The delegate itself sends nothing and just returns true. The result is true unless
        /// ExecuteApiMethod or the InvokeApiMethod wrapper throws, and any exception at all yields
        /// false. With the simulator enabled, the simulator's value is returned.
        /// </summary>
        public async Task<bool> CanConnectToBackend()
        {
            try
            {
                return await ExecuteApiMethod(() => Task.FromResult(true));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Task<List<CinemaAreaCategory>> FetchAreaCategories(string cinemaId, string sessionId)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchAreaCategories(cinemaId, sessionId));
        }

        public Task<Order> CreateOrder(string cinemaId)
        {
            var request = new OrderRequestData
            {
                CinemaId = cinemaId
            };
            return ExecuteApiMethod(() => UserInitiatedApi.CreateOrder(request));
        }

        public Task<SelectedSeatsResponse> SelectSeats(string orderId, string sessionId, OrderTicketsRequestData orderTicketsRequestData)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.SelectSeats(orderId, sessionId, orderTicketsRequestData));
        }

        public Task<ResultResponse> ValidateEmail(string email)
        {
            var requestData = new ValidateEmailRequestData
            {
                Email = email,
            };
            return ExecuteApiMethod(() => UserInitiatedApi.ValidateEmail(requestData));
        }

        public Task<Booking> ReserveTickets(string orderId)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.ReserveTickets(orderId));
        }

        public Task<Booking> PayWithBonusCard(string orderId)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.PayWithBonusCard(orderId));
        }

        public Task<PaymentInitData> StartPayment(string orderId, string email)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.StartPayment(orderId, email));
        }

        public Task<PaymentStatusData> GetPaymentStatus(string orderId)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.GetPaymentStatus(orderId));
        }

        public Task<OrderStatusData> GetOrderStatus(string orderId)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.GetOrderStatus(orderId));
        }

        public Task<Booking> GetBookingForOrder(string orderId)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.GetBookingForOrder(orderId));
        }

        public Task<bool> CancelOrder(string orderId)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.CancelOrder(orderId));
        }

        public Task<List<BonusCardRechargeItem>> FetchBonusCardRechargeItems()
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FetchBonusCardRechargeItems());
        }

        public Task<PaymentInitData> RechargeBonusCard(string rechargeItemId)
        {
            var request = new RechargeBonusCardRequestData
            {
                RechargeItemId = rechargeItemId
            };
            return ExecuteApiMethod(() => UserInitiatedApi.RechargeBonusCard(request));
        }

        public Task<PaymentInitData> StartBookingRedemption(string bookingId)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.StartBookingRedemption(bookingId));
        }

        public Task<Booking> RedeemWithBonusCard(string bookingId)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.RedeemWithBonusCard(bookingId));
        }

        /// <summary>
        /// Pages through notifications using range.Offset and range.ItemsCount. The priority
        /// selects which client sends the request.
        /// </summary>
        public Task<NotificationsResponse> FetchNotifications(DataRange range, RequestPriority priority)
        {
            return ExecuteApiMethod(async () =>
            {
                return await GetApi(priority).FetchNotifications(range.Offset, range.ItemsCount);
            });
        }

        public Task MarkNotificationsAsRead(IEnumerable<int> ids)
        {
            // The ids are copied into a list at call time, so the caller's sequence is enumerated
            // once.
            return ExecuteVoidApiMethod(async () => await UserInitiatedApi.MarkNotificationsAsRead(ids.ToList()));
        }

        public Task DeleteNotifications(IEnumerable<int> ids)
        {
            return ExecuteVoidApiMethod(async () => await UserInitiatedApi.DeleteNotifications(ids.ToList()));
        }

        public string GetPricelistUrl(string cinemaId)
        {
            return $"{BaseAddress}api/v1/cinemas/{cinemaId}/price-list";
        }

        /// <summary>
        /// Adapts a Task-only call to the generic path by returning a placeholder false that
        /// callers never see. isRefreshRequest stays false, so void calls also get token refresh.
        /// The retry policy is off unless a caller asks for it.
        /// </summary>
        private Task ExecuteVoidApiMethod(Func<Task> apiFunc, bool ignoreRetryPolicy = true)
        {
            return ExecuteApiMethod(async () =>
            {
                await apiFunc();
                return false;
            }, ignoreRetryPolicy: ignoreRetryPolicy);
        }

        /// <summary>
        /// Runs the call and recovers once from an Unauthorized error by refreshing the token. Only
        /// ApiException with ErrorKind Unauthorized is caught; every other exception propagates
        /// unchanged. By default no retry policy is applied.
        /// </summary>
        private async Task<T> ExecuteApiMethod<T>(Func<Task<T>> apiFunc, bool isRefreshRequest = false, bool ignoreRetryPolicy = true)
        {
            try
            {
                // The simulator replaces the whole request path, including retries and token
                // refresh.
                if (DataSimulator.Instance.IsEnabled)
                {
                    return await DataSimulator.Instance.Simulate<T>();
                }

                return await ExecuteApiMethodWithPolicy(apiFunc, ignoreRetryPolicy);
            }
            catch (ApiException e) when (e.ErrorKind == ErrorKind.Unauthorized)
            {
                // The refresh token is captured before waiting on the semaphore. That lets this
                // call tell afterwards whether another call refreshed the token in the meantime.
                var refreshToken = SecureSettings.RefreshAuthToken;
                if (!isRefreshRequest && !string.IsNullOrWhiteSpace(refreshToken))
                {
                    await ApiRequestSemaphore.WaitAsync();
                    try
                    {
                        // If the stored token changed while this call waited, another call already
                        // refreshed it and this one only retries. For example, two calls failing
                        // with R1: the first refreshes to R2, and the second sees R2 instead of R1
                        // and skips its refresh.
                        if (SecureSettings.RefreshAuthToken == refreshToken)
                        {
                            // RefreshAuthToken runs through this method with isRefreshRequest
                            // true. If it is rejected, it throws Authentication_SessionExpired out
                            // of this block, and the finally still releases the semaphore.
                            UpdateAuthToken((await RefreshAuthToken(refreshToken)).Token);
                        }
                    }
                    finally
                    {
                        ApiRequestSemaphore.Release();
                    }

                    // Read again because another call may have replaced or cleared the stored
                    // token while this one waited. The retry only runs if a refresh token is still
                    // stored.
                    refreshToken = SecureSettings.RefreshAuthToken;

                    if (!string.IsNullOrWhiteSpace(refreshToken))
                    {
                        // Exactly one repeat, always without the retry policy. A second
                        // Unauthorized thrown here propagates directly, because an exception
                        // raised inside a catch block is not caught by that same try.
                        return await ExecuteApiMethodWithPolicy(apiFunc, ignoreRetryPolicy: true);
                    }
                }
                // The refresh itself was rejected. Stored settings are cleared and SessionExpired
                // is raised only when an access token is stored and a handler is attached. The
                // session-expired exception is thrown in every case.
                if (isRefreshRequest)
                {
                    if (!string.IsNullOrEmpty(SecureSettings.AuthToken) && SessionExpired != null)
                    {
                        SecureSettings.Clear();
                        SessionExpired?.Invoke(this, EventArgs.Empty);
                    }
                    throw new ApiException("Session expired", ErrorKind.Authentication_SessionExpired);
                }

                // Reached when no refresh token is stored, or none remains after waiting. The
                // original Unauthorized exception is rethrown.
                throw;
            }
        }

        /// <summary>
        /// Without the policy, the call runs once through InvokeApiMethod. With it, a new Polly
        /// policy is built per call that retries NoInternetConnection errors and the recoverable
        /// HTTP codes up to three times. When the retries run out, the last exception propagates.
        /// </summary>
        private Task<T> ExecuteApiMethodWithPolicy<T>(Func<Task<T>> apiFunc, bool ignoreRetryPolicy = true)
        {
            if (ignoreRetryPolicy)
            {
                return apiFunc.InvokeApiMethod(_serviceConfig);
            }

            var policy = Policy<T>
                .Handle<ApiException>(it => it.ErrorKind == ErrorKind.NoInternetConnection)
                .Or<ApiException>(it => it.HttpCode.HasValue && RecoverableHttpStatusCodes.Contains(it.HttpCode.Value))
                .WaitAndRetryAsync(MaxRetryCountForRequest, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            return policy.ExecuteAsync(() => apiFunc.InvokeApiMethod(_serviceConfig));
        }

        /// <summary>
        /// Raised by ExecuteApiMethod, with this service as sender and empty arguments, after a
        /// rejected refresh has cleared the stored settings.
        /// </summary>
        public event EventHandler SessionExpired;

        /// <summary>
        /// A null response leaves the stored tokens unchanged. Otherwise both values are
        /// overwritten together. A blank RefreshToken in the response therefore turns off the
        /// refresh path in ExecuteApiMethod until a later response stores a new one.
        /// </summary>
        public void UpdateAuthToken(AuthToken authTokenResponse)
        {
            if (authTokenResponse != null)
            {
                SecureSettings.AuthToken = authTokenResponse.Token;
                SecureSettings.RefreshAuthToken = authTokenResponse.RefreshToken;
            }
        }

        /// <summary>
        /// Any RequestPriority value other than Background gets the user-initiated client.
        /// </summary>
        private IElviniaApi GetApi(RequestPriority requestPriority)
        {
            switch (requestPriority)
            {
                case RequestPriority.Background:
                    return BackgroundApi;
                case RequestPriority.UserInitiated:
                    return UserInitiatedApi;
            }

            return UserInitiatedApi;
        }

        /// <summary>
        /// Unlike FetchAvailableSessionDates, the flags are passed exactly as given, so false is
        /// sent as false rather than omitted.
        /// </summary>
        public Task<List<DateTimeOffset>> FavoriteeAvailablSessionDates(string movieId, string cinemaId, bool isComingSoon, bool isTopMovies)
        {
            return ExecuteApiMethod(() => UserInitiatedApi.FavoriteAvailableSessionDatesObsolete(movieId, cinemaId, isComingSoon, isTopMovies));
        }

        #endregion
    }
}
