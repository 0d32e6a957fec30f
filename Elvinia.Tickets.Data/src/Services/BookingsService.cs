/*
 * Keeps a locally cached list of bookings sorted by session start date, plus each booking's Apple
 * Wallet pass bytes in a separate blob cache keyed by booking Id. Bookings are fetched through a
 * cached API wrapper under one key, and added or cancelled bookings are edited in that cached list
 * and written back. The first fetch, and every cache update raised by the wrapper, start a
 * background loop that downloads a pass for each cached booking, retrying every five minutes until
 * all succeed or a newer loop replaces it. Clear deletes the list and all pass entries and stops
 * that loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using AppleWallet;
using BaseTools.Core.Services.Data;
using BaseTools.Core.Threading;
using BaseTools.Core.Utility;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services.Primitives;
using Akavache;

namespace Elvinia.Tickets.Data.Services
{
    public class BookingsService : IBookingsService
    {
        /// <summary>
        /// Wait between rounds of the background pass loop after the backend was unreachable or any
        /// pass failed.
        /// </summary>
        private static readonly TimeSpan WalletPackagesReloadingPeriod = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Passes are kept until two days after their session start, then expire from the blob
        /// cache.
        /// </summary>
        private static readonly TimeSpan WalletPackageAdditionalStoringPeriod = TimeSpan.FromDays(2);
        /// <summary>
        /// A session that started more than a day ago is dropped from fetched lists, e.g. one
        /// starting 10:00 UTC stays until 10:00 UTC the next day.
        /// </summary>
        private static readonly TimeSpan BookingExpiringPeriod = TimeSpan.FromDays(1);

        private const string BookingsCacheKey = @"Bookings";
        /// <summary>
        /// Clear finds every stored pass by this prefix, so all pass keys must be built with
        /// GetWalletPackageCacheKey.
        /// </summary>
        private const string WalletPackageStorageKeyPrefix = @"WalletPackage_";

        private readonly IElviniaApiService _apiService;
        private readonly IBlobCache _blobCache;
        private readonly CachedApiService _cachedApi;
        private readonly IDataCacheService _cache;

        /// <summary>
        /// Source of the newest refresh loop; null means no loop started since construction or the
        /// last Clear, which is what RefreshAllWalletPackagesOnFirstRun checks.
        /// </summary>
        private CancellationTokenSource _walletsLoadingCancellationSource;

        public BookingsService(IElviniaApiService service, CacheServices cacheServices, IBlobCache blobCache)
        {
            _blobCache = blobCache;
            _cache = cacheServices.PersistentCache;
            _cachedApi = new CachedApiService(_cache);
            // Each CacheUpdated from the wrapper restarts the pass loop, cancelling any loop
            // already running.
            _cachedApi.CacheUpdated += OnBookingsCollectionChanged;

            _apiService = service;
        }

        public async Task Clear()
        {
            await _cache.Delete(BookingsCacheKey);
            
            // Cancelling also resets the field, so the next fetch starts a fresh loop;
            // cancellation is only checked between bookings, so one download in progress can still
            // finish.
            StopRefreshingWalletPackages();

            // Only prefixed pass entries are invalidated; other blob cache entries remain.
            var walletCacheKeys = (await _blobCache.GetAllKeys()).Where(k => k.StartsWith(WalletPackageStorageKeyPrefix, StringComparison.InvariantCulture)).ToArray();
            if (walletCacheKeys.Length != 0)
            {
                await _blobCache.Invalidate(walletCacheKeys);
            }
        }

        public async Task<Booking> GetBookingForOrder(string orderId, bool storeToCache)
        {
            var booking = await _apiService.GetBookingForOrder(orderId);
            
            // Null results are never cached, and storing also fetches the booking's pass.
            if (storeToCache && booking != null)
            {
                await AddOrReplaceBooking(booking);
            }

            return booking;
        }

        public async Task<ObservableCollection<Booking>> FetchBookings(CacheFetchingMode fetchingMode, RequestPriority priority = RequestPriority.UserInitiated)
        {
            var settings = new CollectionRequestSettings { CacheMode = fetchingMode };
            // The live result is sorted by session start before the wrapper caches it;
            // fetchingMode decides whether cached or live data is returned.
            var bookings = await _cachedApi.ExecuteRequest(BookingsCacheKey, settings, async () => new ObservableCollection<Booking>(
                    (await _apiService.FetchBookings(priority))
                        .OrderBy(b => b.SessionStartDate)));

            // Trims expired sessions from the returned collection.
            await RemoveOldBookings(bookings);
            // Starts the pass loop only if none has started since construction or the last Clear.
            RefreshAllWalletPackagesOnFirstRun();

            return bookings;
        }

        public async Task AddOrReplaceBooking(Booking booking)
        {
            {
                var cachedBookingsData = await _cache.Read<ObservableCollection<Booking>>(BookingsCacheKey);
                // With no cached list yet, a live fetch seeds it so the new booking joins the full
                // list; if that fails an empty list is stored, because AddBookingToCachedData does
                // nothing when the list is null.
                if (!cachedBookingsData.IsExist)
                {
                    try
                    {
                        await FetchBookings(CacheFetchingMode.RealData, RequestPriority.UserInitiated);
                    }
                    catch (Exception)
                    {
                        var bookings = new ObservableCollection<Booking>();
                        await _cache.Update(BookingsCacheKey, bookings);
                    }
                }
            }

            // Removing first also invalidates the stored pass, so the download below fetches a
            // fresh pass instead of returning early on the existing key.
            await ThreadDispatcher.InvokeInMainThread(async () =>
            {
                await RemoveBookingFromCache(booking);
                await AddBookingToCachedData(booking);
            });
            
            try
            {
                // A failed pass download never fails the add; the booking stays cached without a
                // pass.
                await LoadAndStoreWalletPackage(booking, RequestPriority.UserInitiated);
            }
            catch
            {
                // ignore network issues or missing wallet pass data
            }
        }

        public async Task CancelReservation(Booking booking)
        {
            // The server cancellation runs first, so if it throws the cached booking and its pass
            // are left in place.
            await _apiService.CancelBooking(booking);
            await RemoveBookingFromCache(booking);
        }

        private async Task RemoveBookingFromCache(Booking booking)
        {
            var bookings = (await _cache.Read<ObservableCollection<Booking>>(BookingsCacheKey)).Data;
            // The list is written back only when a booking was actually removed, but the pass
            // entry is invalidated either way.
            if (bookings != null && bookings.RemoveAll(b => b.Id == booking.Id) > 0)
            {
                await _cache.Update(BookingsCacheKey, bookings);
            }
            
            var walletCacheKey = GetWalletPackageCacheKey(booking);
            await _blobCache.Invalidate(walletCacheKey);
        }

        private async Task AddBookingToCachedData(Booking booking)
        {
            var bookings = (await _cache.Read<ObservableCollection<Booking>>(BookingsCacheKey)).Data;
            if (bookings != null)
            {
                bookings.RemoveAll(b => b.Id == booking.Id);
                // Insertion keeps ascending session start order; earlier removal by Id prevents
                // duplicates.
                bookings.InsertSorted(booking, Comparer<Booking>
                    .Create((x, y) => x.SessionStartDate > y.SessionStartDate ? 1
                        : x.SessionStartDate < y.SessionStartDate ? -1
                        : 0));
                await _cache.Update(BookingsCacheKey, bookings);
            }
        }

        private static async Task RemoveOldBookings(IList<Booking> bookings)
        {
            if (bookings == null)
            {
                return;
            }

            // Checked first so the main-thread dispatch only happens when something is expired.
            if (bookings.Any(b => b.SessionStartDate.UtcDateTime + BookingExpiringPeriod < DateTime.UtcNow))
            {
                await ThreadDispatcher.InvokeInMainThread(() =>
                {
                    bookings.RemoveAll(b => b.SessionStartDate.UtcDateTime + BookingExpiringPeriod < DateTime.UtcNow);
                });
            }
        }

        public async Task<PKPassWrapper> LoadWalletPackage(Booking booking)
        {
            var cacheKey = GetWalletPackageCacheKey(booking);
            // Downloads and stores the pass if it is not already cached, so the read below
            // normally finds it.
            await LoadAndStoreWalletPackage(booking, RequestPriority.UserInitiated);

            PKPassWrapper result;
            try
            {
                var rawData = await _blobCache.Get(cacheKey);
                result = PKPassWrapper.FromArray(rawData);
            }
            catch (Exception exc)
            {
                // A read or parse failure drops the entry so the next call downloads it again; the
                // original exception is rethrown with its stack trace.
                await _blobCache.Invalidate(cacheKey);
                ExceptionDispatchInfo.Capture(exc).Throw();
                throw;
            }

            return result;
        }

        private static string GetWalletPackageCacheKey(Booking booking)
        {
            return WalletPackageStorageKeyPrefix + booking.Id;
        }

        private void RefreshAllWalletPackagesOnFirstRun()
        {
            // Any existing source, even a cancelled one, means a loop was already started.
            if (_walletsLoadingCancellationSource != null)
            {
                return;
            }

            RefreshAllWalletPackages();
        }

        private void StopRefreshingWalletPackages()
        {
            var walletsLoadingCancellationSource = _walletsLoadingCancellationSource;
            // The field is cleared before cancelling so the next fetch can start a new loop.
            _walletsLoadingCancellationSource = null;

            if (walletsLoadingCancellationSource == null)
            {
                return;
            }

            walletsLoadingCancellationSource.Cancel();
        }

        private void OnBookingsCollectionChanged(object sender, CacheUpdatedEventArgs e) =>
             RefreshAllWalletPackages();

        /// <summary>
        /// Fire-and-forget loop: each round loads passes if the backend is reachable, stops when
        /// cancelled, and otherwise waits WalletPackagesReloadingPeriod after a failed round.
        /// </summary>
        private async void RefreshAllWalletPackages()
        {
            if (!PKPassWrapper.IsPassKitAvailable)
            {
                return;
            }

            var currentRequestCancellation = new CancellationTokenSource();
            var previousRequest = _walletsLoadingCancellationSource;
            // The new source is published before the old one is cancelled, so only the newest loop
            // keeps running.
            _walletsLoadingCancellationSource = currentRequestCancellation;

            previousRequest?.Cancel();

            bool isSuccess;
            do
            {
                /* Wallet passes are not cached on the Backend, so network connection is needed to load all bookings from the API
                   and we are not sure if the internet connection is present, so we could schedule the loading... */
                if (await _apiService.CanConnectToBackend())
                {
                    isSuccess = await LoadAllWalletPackages(currentRequestCancellation.Token);
                }
                else
                {
                    isSuccess = false; // retry later
                }

                // Checked after loading so a replaced or stopped loop ends without waiting.
                if (currentRequestCancellation.IsCancellationRequested)
                {
                    break;
                }

                if (!isSuccess)
                {
                    try
                    {
                        await Task.Delay(WalletPackagesReloadingPeriod, currentRequestCancellation.Token);
                    }
                    catch (TaskCanceledException)
                    {
                        // Cancellation during the wait ends the loop immediately.
                        break;
                    }
                }
            } while (!isSuccess);
        }

        /// <summary>
        /// Returns true only when every cached booking's pass was loaded or already stored; false
        /// on cancellation, a cache read failure, or any single failure, while still trying the
        /// remaining bookings.
        /// </summary>
        private async Task<bool> LoadAllWalletPackages(CancellationToken cancellationToken)
        {
            var isSuccess = true;

            try
            {
                var bookings = (await _cache.Read<ObservableCollection<Booking>>(BookingsCacheKey)).Data;
                if (bookings != null)
                {
                    foreach (var booking in bookings)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return false;
                        }

                        try
                        {
                            await LoadAndStoreWalletPackage(booking, RequestPriority.Background);
                        }
                        catch (Exception)
                        {
                            isSuccess = false; // try again if there is an error
                        }
                    }
                }
            }
            catch (Exception)
            {
                isSuccess = false;
            }

            return isSuccess;
        }

        private async Task LoadAndStoreWalletPackage(Booking booking, RequestPriority priority)
        {
            var cacheKey = GetWalletPackageCacheKey(booking);
            // Runs through RequestsQueue under the pass's own cache key.
            await RequestsQueue.Instance.Execute($@"{cacheKey}", async () =>
            {
                // We need the data comparing and updating, so the FetchOrUpdate extension is not suitable here

                var createdAt = await _blobCache.GetCreatedAt(cacheKey);
                // Any existing entry counts as present, so stored passes are never re-downloaded
                // here; replacing one needs invalidating its key first.
                if (createdAt.HasValue)
                {
                    return true; // No connection needed to check if the data has been registered in the cache
                }

                var bytesData = await _apiService.LoadWalletPackage(booking, priority); // Network connection is needed here!
                
                // Parsing throws on bad bytes before insertion, so invalid data is never stored
                // and the exception reaches the caller.
                PKPassWrapper.FromArray(bytesData); // validate the pass is valid

                // E.g. a session at 18:00 local keeps its pass until 18:00 two days later.
                var expirationTime = booking.SessionStartDate.ToLocalTime() + WalletPackageAdditionalStoringPeriod;
                await _blobCache.Insert(cacheKey, bytesData, expirationTime);

                return true;
            });
        }
    }
}
