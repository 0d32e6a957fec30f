using System;
using System.Collections.Generic;
using System.Linq;
using Elvinia.Tickets.Data.Services;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Requests;
using Elvinia.Tickets.Data.SharedPreferences;
using BaseTools.Core.Services.Data;
using BaseTools.Core.Common;
using BaseTools.Core.Utility;
using Xamarin.Forms.Internals;

namespace Elvinia.Tickets.Services
{
    /// <summary>
    /// Acts as the app's account hub. It tracks sign-in state, keeps the user profile in the
    /// persistent cache and the watchlist in the in-memory cache, and turns a LocationCinema choice
    /// into either a location-based or a favourites-based API call.
    /// </summary>
    public class AccountService : IAccountService
    {
        /// <summary>
        /// Backs IsBonusCardActiveChanged. Xamarin.Forms' WeakEventManager holds subscribers
        /// weakly, so a page that subscribes is not kept alive by this service.
        /// </summary>
        readonly WeakEventManager _weakEventManager = new WeakEventManager();

        readonly IElviniaApiService _apiService;
        readonly IBookingsService _bookingService;
        readonly INotificationService _notificationService;
        readonly IDataCacheService _cache;
        readonly ICinemasService _cinemasService;
        /// <summary>
        /// Wraps the persistent cache. Only the user profile under UserDataStorageKey goes through
        /// it.
        /// </summary>
        readonly CachedApiService _cachedApiService;
        /// <summary>
        /// Wraps the in-memory cache and is used only for the watchlist. Its CacheUpdated event is
        /// turned into WatchlistUpdated by OnInMemoryCacheUpdated.
        /// </summary>
        readonly CachedApiService _inMemoryCachedApiService;
        readonly IElviniaAnalyticsService _analyticsService;

        /// <summary>
        /// The same key is written by SignIn, read by GetUser through _cachedApiService, patched by
        /// the two Update methods and deleted by SignOut, so all of them must agree on it.
        /// </summary>
        const string UserDataStorageKey = "UserProfile";

        /// <summary>
        /// Compared against CacheUpdatedEventArgs.ChangedKey to decide whether WatchlistUpdated
        /// fires, and deleted from the in-memory cache on sign-out.
        /// </summary>
        const string WatchlistStorageKey = "Watchlist";

        public event EventHandler SessionExpired;
        public event EventHandler AuthenticatedStatusChanged;

        public AccountService(IElviniaApiService apiService, IBookingsService bookingService, INotificationService notificationService, ICinemasService cinemasService, CacheServices cacheServices, IElviniaAnalyticsService analyticsService)
        {
            _cache = cacheServices.PersistentCache;
            _cachedApiService = new CachedApiService(_cache);
            _inMemoryCachedApiService = new CachedApiService(cacheServices.InMemoryCache);
            // Without this subscription, changes written to the watchlist key in the in-memory
            // cache would never reach WatchlistUpdated listeners.
            _inMemoryCachedApiService.CacheUpdated += OnInMemoryCacheUpdated;

            _apiService = apiService;
            _apiService.SessionExpired += OnSessionExpired;

            _bookingService = bookingService;
            _notificationService = notificationService;

            _cinemasService = cinemasService;
            _analyticsService = analyticsService;
            PreloadData();
        }

        void OnSessionExpired(object sender, EventArgs e)
        {
            // The API's expiry notification may arrive off the UI thread. Re-raising it through
            // BeginInvokeOnMainThread lets handlers navigate or touch views directly.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                SessionExpired?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Custom add/remove sends subscriptions to the weak event manager instead of a normal
        /// delegate field. The event is raised only from OnUserDataChanged.
        /// </summary>
        public event EventHandler<EventArg<bool>> IsBonusCardActiveChanged
        {
            add { _weakEventManager.AddEventHandler(value, nameof(IsBonusCardActiveChanged)); }
            remove { _weakEventManager.RemoveEventHandler(value, nameof(IsBonusCardActiveChanged)); }
        }

        /// <summary>
        /// Is null when the current Application is not an App. SignIn, SignOut, DeleteAccount and
        /// ForceFiltersReload call members on it without a null check.
        /// </summary>
        App App => Xamarin.Forms.Application.Current as App;

        #region IAccountService

        public bool IsFirstRun
        {
            get => Settings.IsFirstRun;
            set => Settings.IsFirstRun = value;
        }

        /// <summary>
        /// Login state is derived only from the stored auth token. A null or empty token counts as
        /// signed out, and CheckLocation and FetchWatchlist branch on this.
        /// </summary>
        public bool IsLoggedIn => !string.IsNullOrEmpty(SecureSettings.AuthToken);

        /// <summary>
        /// The steps run in a fixed order. The profile is cached under the key GetUser reads, the
        /// token is applied, cinemas react, the main page is rebuilt with the current IsLoggedIn,
        /// and listeners are told. The bonus-card event fires last. PreloadData(true) is not
        /// awaited and is the only shown call that also preloads bookings.
        /// </summary>
        public async Task SignIn(SignInResponse response)
        {
            await _cache.Write(UserDataStorageKey, response.User);
            _apiService.UpdateAuthToken(response.Token);


            await _cinemasService.OnAuthenticationStatusChanged();

            await App.ResetMainTabbedPage(IsLoggedIn);

            AuthenticatedStatusChanged?.Invoke(this, EventArgs.Empty);

            OnUserDataChanged(response.User);

            PreloadData(true);
        }

        public void ForceFiltersReload()
        {
            App.ForceFiltersReload();
        }

        public async Task SignIn(string email, string password)
        {
            // Exceptions from the API sign-in propagate before any local state is touched.
            var signInResponse = await _apiService.SignIn(email, password);
            await SignIn(signInResponse);
        }

        /// <summary>
        /// Does nothing when signed out. The fetch calls are not awaited, so this returns without
        /// waiting for them; the catch only sees exceptions thrown while starting them. Bookings
        /// load only when preloadBookings is true.
        /// </summary>
        public async Task PreloadData(bool preloadBookings = false)
        {
            if (IsLoggedIn)
            {
                try
                {
                    _notificationService.FetchNotifications(fetchingMode: CacheFetchingMode.ActualCacheThenRealData);
                    _cinemasService.FetchCinemas(CacheFetchingMode.ActualCacheThenRealData);
                    GetUser();

                    if (preloadBookings)
                    {
                        _bookingService.FetchBookings(fetchingMode: CacheFetchingMode.ActualCacheThenRealData);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public async Task SignOut()
        {
            // Runs first, so every later IsLoggedIn read in this method, including the one passed
            // to ResetMainTabbedPage, sees state after SecureSettings.Clear.
            ClearSettings();

            await _inMemoryCachedApiService.Cache.Delete(WatchlistStorageKey);

            await _bookingService.Clear();
            await _notificationService.Clear();
            await _cache.Delete(UserDataStorageKey);



            await App.ResetMainTabbedPage(IsLoggedIn);

            await _cinemasService.OnAuthenticationStatusChanged();

            // Passing null makes OnUserDataChanged raise IsBonusCardActiveChanged with false, so
            // bonus-card UI resets.
            OnUserDataChanged(null);

            AuthenticatedStatusChanged?.Invoke(this, EventArgs.Empty);

            App.ShowMyAccountIndicator = false;
        }

        /// <summary>
        /// Creates the account but does not sign in. The analytics event records only whether each
        /// optional field was filled, never its value. For example, a MobilePhone of "  " logs
        /// false because IsNullOrWhiteSpace treats whitespace as empty.
        /// </summary>
        public async Task SignUp(User user)
        {
            await _apiService.CreateUser(user);
            _analyticsService.FirebaseAnalytics.LogAccountWasCreatedEvent(new Dictionary<string, bool>
            {
                { "Mobile_number_is_filled", !string.IsNullOrWhiteSpace(user.MobilePhone) },
                { "Country_is_filled", !string.IsNullOrWhiteSpace(user.Country) },
                { "Zip_code_is_filled", !string.IsNullOrWhiteSpace(user.ZipCode) },
                { "City_is_filled", !string.IsNullOrWhiteSpace(user.City) },
                { "Address_is_filled", !string.IsNullOrWhiteSpace(user.Address1) }
            });
        }

        /// <summary>
        /// If DeleteUser throws, the method stops there and no local data is cleared. Navigation is
        /// reset only after SignOut has finished its cleanup.
        /// </summary>
        public async Task DeleteAccount()
        {
            await _apiService.DeleteUser();
            await SignOut();
            App.ResetNavigationStack();
        }

        public void ClearSettings()
        {
            SecureSettings.Clear();
        }

        public Task<BonusBalance> GetBonusBalance()
        {
            return _apiService.FetchBonusBalance();
        }

        public async Task<bool> GetIsBonusCardActive()
        {
            // Cache mode keeps this from reaching the network per the mode name. GetUser also
            // raises IsBonusCardActiveChanged as a side effect, and a missing user yields false.
            var u = await GetUser(CacheFetchingMode.Cache);
            return u?.IsBonusCardActive ?? false;
        }

        public Task<List<BonusCardRechargeItem>> GetBonusCardRechargeItems()
        {
            return _apiService.FetchBonusCardRechargeItems();
        }

        public Task<PaymentInitData> RechargeBonusCard(string rechargeItemId)
        {
            return _apiService.RechargeBonusCard(rechargeItemId);
        }

        public Task<List<FavoriteGenre>> GetFavoriteGenres()
        {
            return _apiService.FetchFavoriteGenres();
        }

        public async Task SaveFavoriteGenres(List<FavoriteGenre> genres)
        {
            await _apiService.SaveFavoriteGenres(genres);
            _analyticsService.FirebaseAnalytics.LogFavoriteGenresAreUpdatedEvent();
        }

        /// <summary>
        /// Each returned item gets Type Location. When one is later passed into the location-based
        /// queries, it then carries that type into CheckLocation and LocationCinema.IsForLocations.
        /// </summary>
        public async Task<List<LocationCinema>> GetLocations()
        {
            var response = await _apiService.FetchLocations();
            response.ForEach(i => i.Type = LocationCinemaType.Location);

            return response.ToList();
        }

        /// <summary>
        /// Normalises the location, then picks the location endpoint or the favourites endpoint.
        /// The result's DateTimeOffset values are reduced with .DateTime, which keeps the clock
        /// time and drops the offset: 18:00 +02:00 becomes 18:00 with Kind Unspecified.
        /// </summary>
        public async Task<List<DateTime>> GetAvailableSessionDates(LocationCinema location, string movieId, string cinemaId, bool isComingSoon = false, bool isTopMovies = false)
        {
            CheckLocation(ref location);

            List<DateTimeOffset> result = null;
            if (LocationCinema.IsForLocations(location))
            {
                // Sends a numeric id only for a location whose Id parses as an int. An Id of "12"
                // sends 12, while "abc", or any non-Location type, sends null.
                var intLocation = (LocationCinema.IsLocation(location) && int.TryParse(location.Id, out var intRes)) ? intRes : (int?)null;
                result = await _apiService.FetchAvailableSessionDates(intLocation, movieId, cinemaId, isComingSoon, isTopMovies);
            }
            else
            {
                result = await _apiService.FavoriteeAvailablSessionDates(movieId, location?.Id, isComingSoon, isTopMovies);
            }

            return result.Select(i => i.DateTime).ToList();

        }

        /// <summary>
        /// Converts dates the same way as GetAvailableSessionDates: the offset is dropped and the
        /// clock time is kept.
        /// </summary>
        public async Task<List<DateTime>> GetAvailableMovieMonths(string movieId, bool isComingSoon)
        {
            List<DateTimeOffset> dates = await _apiService.FetchAvailableMovieMonths(movieId, isComingSoon);

            return dates.Select(i => i.DateTime).ToList();
        }

        public async Task<List<DateTime>> GetAvailableEventMonths()
        {
            List<DateTimeOffset> dates = await _apiService.FetchAvailableEventMonths();

            return dates.Select(i => i.DateTime).ToList();
        }

        /// <summary>
        /// Uses the same location branching and int parsing as GetAvailableSessionDates.
        /// </summary>
        public Task<List<Movie>> GetMoviesUpcoming(LocationCinema location, DateTime? date)
        {
            CheckLocation(ref location);

            if (LocationCinema.IsForLocations(location))
            {
                var intLocation = (LocationCinema.IsLocation(location) && int.TryParse(location.Id, out var intRes)) ? intRes : (int?)null;
                return _apiService.FetchMoviesUpcoming(intLocation, date);
            }
            return _apiService.FavoriteMoviesUpcoming(location?.Id, date);
        }

        /// <summary>
        /// Takes the location by ref so a null argument is replaced in the caller's variable;
        /// otherwise it mutates the passed object. A Type of 0, the unset enum value, becomes
        /// NearestCity. For an anonymous user, anything not for locations is rewritten: a favourite
        /// cinema with Id "7" ends up as NearestCity with a null Id.
        /// </summary>
        public void CheckLocation(ref LocationCinema location)
        {
            if (location == null)
            {
                location = new LocationCinema();
            }

            if (location.Type == 0)
            {
                location.Type = LocationCinemaType.NearestCity;
            }

            // If only location is passed for anonymous user - add null
            if (!this.IsLoggedIn && !LocationCinema.IsForLocations(location))
            {
                location.Type = LocationCinemaType.NearestCity;
                location.Id = null;
            }
        }

        /// <summary>
        /// CheckLocation runs first, so location is non-null when location.Id is read below.
        /// </summary>
        public Task<List<Movie>> GetMoviesTop(LocationCinema location, DateTime? date)
        {
            CheckLocation(ref location);

            if (LocationCinema.IsForLocations(location))
            {
                var intLocation = (LocationCinema.IsLocation(location) && int.TryParse(location.Id, out var intRes)) ? intRes : (int?)null;
                return _apiService.FetchMoviesTop(intLocation, date);
            }
            return _apiService.FavoriteMoviesTop(location.Id, date);
        }

        public Task<List<MovieSessions>> GetFavoriteCinemaMovies(DateTime? date, string cinemaId, bool isComingSoon, bool isTopMovies)
        {
            return _apiService.FetchCinemaMoviesTop(date, cinemaId);
        }

        /// <summary>
        /// Follows the same location branching as GetMoviesUpcoming.
        /// </summary>
        public Task<List<Movie>> GetMovies(LocationCinema location, DateTime? date)
        {
            CheckLocation(ref location);

            if (LocationCinema.IsForLocations(location))
            {
                var intLocation = (LocationCinema.IsLocation(location) && int.TryParse(location.Id, out var intRes)) ? intRes : (int?)null;
                return _apiService.FetchMovies(intLocation, date);
            }
            return _apiService.FavoriteMovies(location.Id, date);
        }

        /// <summary>
        /// Follows the same location branching as GetMoviesUpcoming, targeting events.
        /// </summary>
        public Task<List<Event>> GetEvents(LocationCinema location, DateTime? date)
        {
            CheckLocation(ref location);

            if (LocationCinema.IsForLocations(location))
            {
                var intLocation = (LocationCinema.IsLocation(location) && int.TryParse(location.Id, out var intRes)) ? intRes : (int?)null;
                return _apiService.FetchEvents(intLocation, date);
            }
            return _apiService.FavoriteEvents(location?.Id, date);
        }

        /// <summary>
        /// Follows the same location branching, returning cinemas grouped with their movies.
        /// </summary>
        public Task<List<CinemaMovies>> GetCinemasWithMovies(LocationCinema location, DateTime? date)
        {
            CheckLocation(ref location);

            if (LocationCinema.IsForLocations(location))
            {
                var intLocation = (LocationCinema.IsLocation(location) && int.TryParse(location.Id, out var intRes)) ? intRes : (int?)null;
                return _apiService.FetchCinemasWithMovies(intLocation, date);
            }
            return _apiService.FavoriteCinemasWithMovies(location?.Id, date);
        }

        public async Task<User> GetUser()
        {
            return await GetUser(CacheFetchingMode.ActualCacheThenRealData);
        }

        /// <summary>
        /// Reads through the persistent cached API service under UserDataStorageKey, using the API
        /// as the source. Every call, including cache-only ones, raises IsBonusCardActiveChanged
        /// even when the value has not changed.
        /// </summary>
        public async Task<User> GetUser(CacheFetchingMode cacheMode)
        {
            var user = await _cachedApiService.ExecuteRequest(UserDataStorageKey, new RequestSettings { CacheMode = cacheMode }, () => _apiService.GetUser());
            OnUserDataChanged(user);

            return user;
        }

        /// <summary>
        /// Silent background refresh: it is skipped when signed out, and any failure is swallowed
        /// so callers never see an exception.
        /// </summary>
        public async Task RefreshUserIfNeeded()
        {
            if (!IsLoggedIn) return;

            try
            {
                await GetUser();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The server is updated first. Then only the three notification flags are copied onto the
        /// cached profile, so other cached fields stay as they were. If no profile is cached, only
        /// the server result is returned.
        /// </summary>
        public async Task<UpdateInfoServicesRequestData> UpdateInfoServices(UpdateInfoServicesRequestData updateInfoServicesRequestData)
        {
            var updatedData = await _apiService.UpdateInfoServices(updateInfoServicesRequestData);

            var user = await GetUser(CacheFetchingMode.Cache);
            if (user != null)
            {
                user.SendNewsletter = updatedData.SendNewsletter;
                user.FamilyClubAndChildrenActions = updatedData.FamilyClubAndChildrenActions;
                user.Opera = updatedData.Opera;
                await _cachedApiService.UpdateCachedData(UserDataStorageKey, user);
            }

            return updatedData;
        }

        /// <summary>
        /// Copies the returned personal fields onto the cached profile and writes it back with
        /// _cache.Write under the profile key.
        /// </summary>
        public async Task<UserPersonalInfo> UpdatePersonalData(UpdatePersonalDataRequestData updatePersonalDataRequestData)
        {
            var updatedData = await _apiService.UpdatePersonalData(updatePersonalDataRequestData);

            var user = await GetUser(CacheFetchingMode.Cache);
            if (user != null)
            {
                user.FirstName = updatedData.FirstName;
                user.LastName = updatedData.LastName;
                // FullName is rebuilt from the parts. A FirstName of "Ana" with an empty LastName
                // gives "Ana ", which Trim turns into "Ana".
                user.FullName = $"{updatedData.FirstName} {updatedData.LastName}".Trim();
                user.DateOfBirth = updatedData.DateOfBirth;
                user.Gender = updatedData.Gender;
                user.MobilePhone = updatedData.MobilePhone;
                user.ZipCode = updatedData.ZipCode;
                user.City = updatedData.City;
                user.LocalityName = updatedData.LocalityName;
                user.Address1 = updatedData.Address1;
                user.WorkZipCode = updatedData.WorkZipCode;
                await _cache.Write(UserDataStorageKey, user);
            }

            return updatedData;
        }

        public Task ChangePassword(ChangePasswordRequestData changePasswordRequestData)
        {
            return _apiService.ChangePassword(changePasswordRequestData);
        }

        public Task ResetPassword(string email)
        {
            return _apiService.ResetPassword(email);
        }

        public event EventHandler WatchlistUpdated;

        /// <summary>
        /// Ignores in-memory cache changes for any key other than the watchlist.
        /// </summary>
        void OnInMemoryCacheUpdated(object sender, CacheUpdatedEventArgs e)
        {
            if (e.ChangedKey == WatchlistStorageKey)
            {
                WatchlistUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// For anonymous users, returns a new empty Watchlist without touching the cache or the
        /// API. Signed-in callers go through the in-memory cached request.
        /// </summary>
        public async Task<Watchlist> FetchWatchlist(CacheFetchingMode cacheMode)
        {
            if (!IsLoggedIn)
            {
                return new Watchlist();
            }

            return await _inMemoryCachedApiService.ExecuteRequest(WatchlistStorageKey, new RequestSettings { CacheMode = cacheMode }, async () => {
                return await _apiService.FetchWatchlist();
            });
        }

        /// <summary>
        /// The API call comes first; if it fails, the exception propagates and nothing is logged.
        /// Rather than replacing the cached watchlist, the new entry is taken from the server
        /// response and inserted into the cached copy.
        /// </summary>
        public async Task AddMovieToWatchlist(string movieId, string title)
        {
            var updatedWatchlist = await _apiService.AddMovieToWatchlist(movieId);
            _analyticsService.FirebaseAnalytics.LogMovieWatchListStatusChangedEvent(title, true);

            try
            {
                var watchlist = await FetchWatchlist(CacheFetchingMode.Cache);
                if (watchlist != null)
                {
                    var newMovieItem = updatedWatchlist.Movies.FirstOrDefault(m => m.ItemId == movieId);
                    if (newMovieItem != null)
                    {
                        var movie = newMovieItem.Entity;
                        // Counts the leading movies that start no later than the new one, so the
                        // new entry lands after any equal dates. With start days 1, 5, 9 and a new
                        // movie on day 5, the index is 2. This keeps ascending order only if the
                        // cached list is already sorted.
                        var index = watchlist.Movies.TakeWhile(m => m.Entity.StartDate <= movie.StartDate).Count();
                        watchlist.Movies.Insert(index, newMovieItem);
                        await _inMemoryCachedApiService.UpdateCachedData(WatchlistStorageKey, watchlist);
                    }
                }
            }
            catch
            {
                // Any failure while patching the cache falls back to expiring the key and
                // refetching. The API change has already succeeded at this point.
                await TryReloadWatchlist();
            }
        }

        public async Task RemoveMovieFromWatchlist(string movieId, string title)
        {
            // Watchlist entries have their own Id, separate from ItemId, which holds the movie id.
            // The entry Ids are collected here because the removal API takes entry Ids. When
            // nothing matches, an empty array is still sent.
            var watchlist = await FetchWatchlist(CacheFetchingMode.FullCacheThenRealData);
            var removedIds = watchlist.Movies.Where(item => item.ItemId == movieId).Select(item => item.Id).ToArray();
            await RemoveItemsFromWatchlist(removedIds);
            _analyticsService.FirebaseAnalytics.LogMovieWatchListStatusChangedEvent(title, false);
        }

        public async Task AddEventToWatchlist(string eventId, string title)
        {
            var updatedWatchlist = await _apiService.AddEventToWatchlist(eventId);
            _analyticsService.FirebaseAnalytics.LogEventWatchListStatusChangedEvent(title, true);

            try
            {
                var watchlist = await FetchWatchlist(CacheFetchingMode.Cache);
                if (watchlist != null)
                {
                    var newEventItem = updatedWatchlist.Events.FirstOrDefault(m => m.ItemId == eventId);
                    if (newEventItem != null)
                    {
                        var item = newEventItem.Entity;
                        // An event with no StartDate is appended at the end.
                        var index = watchlist.Events.Count;
                        var startDate = item.StartDate;
                        if (startDate.HasValue)
                        {
                            // The count stops at the first event without a date or with a later
                            // date. With dated days 2, 6, an undated event, then 8, a new event on
                            // day 9 gets index 2, before the undated one.
                            index = watchlist.Events.TakeWhile(e => e.Entity.StartDate.HasValue && e.Entity.StartDate.Value <= startDate.Value).Count();
                        }

                        watchlist.Events.Insert(index, newEventItem);
                        await _inMemoryCachedApiService.UpdateCachedData(WatchlistStorageKey, watchlist);
                    }
                }
            }
            catch
            {
                await TryReloadWatchlist();
            }
        }

        /// <summary>
        /// Materialised once because the ids are used for the API call and then by two RemoveAll
        /// predicates.
        /// </summary>
        public async Task RemoveItemsFromWatchlist(IEnumerable<string> removedIds)
        {
            var idCollection = removedIds.ToList();
            await _apiService.RemoveItemsFromWatchlist(idCollection);

            try
            {
                var watchlist = await FetchWatchlist(CacheFetchingMode.Cache);
                if (watchlist != null)       
                {
                    var totalRemoved = 0;
                    // RemoveAll returns how many items it deleted. Summing both lists lets the
                    // cache write be skipped when no entry matched.
                    totalRemoved += watchlist.Movies.RemoveAll(i => idCollection.Contains(i.Id));
                    totalRemoved += watchlist.Events.RemoveAll(i => idCollection.Contains(i.Id));

                    if (totalRemoved > 0)
                    {
                        await _inMemoryCachedApiService.UpdateCachedData(WatchlistStorageKey, watchlist);
                    }
                }
            }
            catch
            {
                await TryReloadWatchlist();
            }
        }

        public async Task RemoveEventFromWatchlist(string eventId, string title)
        {
            // Mirrors RemoveMovieFromWatchlist for events, matching on ItemId and sending entry
            // Ids.
            var watchlist = await FetchWatchlist(CacheFetchingMode.FullCacheThenRealData);
            var removedIds = watchlist.Events.Where(item => item.ItemId == eventId).Select(item => item.Id).ToArray();
            await RemoveItemsFromWatchlist(removedIds);
            _analyticsService.FirebaseAnalytics.LogEventWatchListStatusChangedEvent(title, false);
        }

        /// <summary>
        /// Expiring the key first means the RealData fetch replaces the stale copy. Errors are
        /// ignored so the add/remove methods that call this still complete.
        /// </summary>
        async Task TryReloadWatchlist()
        {
            try
            {
                await _inMemoryCachedApiService.ExpireCacheKey(WatchlistStorageKey);
                await FetchWatchlist(CacheFetchingMode.RealData);
            }
            catch (Exception)
            {
            }
        }

        public Task<MovieDetails> GetMovie(string id)
        {
            return _apiService.FetchMovie(id);
        }

        public Task<Event> GetEvent(string id)
        {
            return _apiService.FetchEvent(id);
        }

        public Task<FavoriteCinema> GetCinema(string id)
        {
            return _apiService.FetchCinema(id);
        }

        public Task<List<DateSessions>> GetMovieSessions(LocationCinema location, DateTime? date, string movieId, List<ExtendedFilterItem> technologies, List<ExtendedFilterItem> versions)
        {
            CheckLocation(ref location);

            technologies = technologies ?? new List<ExtendedFilterItem>();
            versions = versions ?? new List<ExtendedFilterItem>();

            if (LocationCinema.IsForLocations(location))
            {
                var intLocation = (LocationCinema.IsLocation(location) && int.TryParse(location.Id, out var intRes)) ? intRes : (int?)null;
                return _apiService.FetchMovieSessions(intLocation, date, movieId, technologies, versions);
            }
            return _apiService.FavoriteMovieSessions(location?.Id, date, movieId, technologies, versions);
        }

        public Task<List<MovieSessions>> GetCinemaSessions(DateTime? date, string cinemaId)
        {
            return _apiService.FetchCinemaSessions(date, cinemaId);
        }

        public Task<SessionDetails> GetSession(string id)
        {
            return _apiService.FetchSession(id);
        }

        public Task<List<HistoryItem>> GetHistory(DateTime? dateTo)
        {
            return _apiService.FetchHistory(dateTo);
        }

        public async Task<bool> ValidateEmail(string email)
        {
            // A null response or a null Result both come out as false.
            var result = (await _apiService.ValidateEmail(email))?.Result;
            return result.GetValueOrDefault();
        }

        public async Task<AppleWallet.PKPassWrapper> LoadBonusCardWalletPackage()
        {
            var rawData = await _apiService.LoadBonusCardWalletPackage();
            // The raw bytes from the API are wrapped as a wallet pass package.
            return AppleWallet.PKPassWrapper.FromArray(rawData);
        }

        void OnUserDataChanged(User user)
        {
            // A null user, as passed by SignOut, reports false, so listeners always receive a
            // definite value.
            var isBonusCardActive = user?.IsBonusCardActive ?? false;
            _weakEventManager.HandleEvent(this, new EventArg<bool>(isBonusCardActive), nameof(IsBonusCardActiveChanged));
        }

        public async Task<List<FavoriteCinema>> FetchFavoriteCinemas()
        {
            // Delegates to the cinemas service; no caching happens here.
            return await _cinemasService.FetchFavoriteCinemas();
        }

        #endregion
    }
}
