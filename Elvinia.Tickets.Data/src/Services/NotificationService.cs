/*
 * Keeps the notification list in an in-memory cache under one key and keeps it in step with the
 * server. FetchNotifications reads through CachedApiService and supplies the API call used when
 * data must be fetched. MarkAsRead and Delete call the server first, then patch the cached
 * response and its counters and write it back. HandleNotificationReceived adds pushed
 * notifications to the cached list. Cache updates reported for the notifications key are raised
 * again as NotificationsChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Data.Services.Primitives;
using BaseTools.Core.Utility;
using Elvinia.Tickets.Data.Models;
using BaseTools.Core.Services.Data;

namespace Elvinia.Tickets.Data.Services
{
    public class NotificationService : INotificationService
    {
        public event EventHandler NotificationsChanged;

        private readonly IElviniaApiService ApiService;
        /// <summary>
        /// Wraps the shared in-memory cache; its CacheUpdated event is subscribed in the
        /// constructor and is not unsubscribed here.
        /// </summary>
        private readonly CachedApiService cacheService;

        private const string NotificationsCacheKey = "NotificationsList";
        /// <summary>
        /// Used by Delete: if fewer cached items than this remain while the server has more, the
        /// key is expired so the next fetch reloads.
        /// </summary>
        private const int MinNumberOfItemsToAutoRefresh = 10;

        public NotificationService(IElviniaApiService apiService, CacheServices cacheServices)
        {
            this.ApiService = apiService;

            cacheService = new CachedApiService(cacheServices.InMemoryCache);
            cacheService.CacheUpdated += OnCacheUpdated;
        }

        private void OnCacheUpdated(object sender, CacheUpdatedEventArgs e)
        {
            // Updates to other keys in the shared cache are ignored.
            if (e.ChangedKey == NotificationsCacheKey)
            {
                NotificationsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public async Task<NotificationsResponse> FetchNotifications(CacheFetchingMode fetchingMode, DataRange range = null, RequestPriority priority = RequestPriority.UserInitiated)
        {
            // A null range is replaced here so that the cache settings and the API call below use
            // the same DataRange object.
            range = range ?? new DataRange();
            var args = new CollectionRequestSettings()
            {
                CacheMode = fetchingMode,
                Range = range,
                CacheDuration = TimeSpan.FromMinutes(4) //Otherwise the cache can return old data
            };

            return await cacheService.ExecuteRequest(NotificationsCacheKey, args, async () =>
            {
                var response = await ApiService.FetchNotifications(range, priority);
                // The fetched items are copied into an ObservableCollection before the response is
                // stored in the cache.
                response.Items = new ObservableCollection<Notification>(response.Items);
                return response;
            });
        }

        public async Task MarkAsRead(IEnumerable<int> ids)
        {
            // Materialized once, because the ids go to the server and are then checked repeatedly
            // with Contains.
            var idsArray = ids.ToArray();
            //First updated on server 
            await ApiService.MarkNotificationsAsRead(idsArray);

            //Update cache
            NotificationsResponse cachedData = await FetchNotifications(CacheFetchingMode.Cache, new DataRange(), RequestPriority.UserInitiated);
            // If the cache lookup yields null, only the server is updated.
            if (cachedData != null)
            {
                if (cachedData.Items.Count > 0)
                {
                    int alreadyReadNotifications = 0;
                    var notifications = cachedData.Items.Where(i => idsArray.Contains(i.Id));
                    foreach (var notification in notifications)
                    {
                        if (!notification.IsRead)
                        {
                            notification.IsRead = true;
                        }
                        else
                        {
                            alreadyReadNotifications++;
                        }
                    }

                    // The unread count drops by the ids that were newly marked, clamped at zero.
                    // For example, 5 ids with 2 already read and TotalUnreadCount 2 gives min(2,
                    // 3) = 2, which leaves 0. Ids not found in the cache count as newly read.
                    cachedData.TotalUnreadCount -= Math.Min(cachedData.TotalUnreadCount, idsArray.Length - alreadyReadNotifications);
                    await cacheService.UpdateCachedData(NotificationsCacheKey, cachedData);
                }
            }
        }

        public async Task Delete(IEnumerable<Notification> notifications)
        {
            // The unread count below is taken from the caller's Notification objects, not from the
            // cached copies.
            var deletedNotificationsArray = notifications.ToArray();
            int[] idsArray = notifications.Select(n => n.Id).ToArray();

            await ApiService.DeleteNotifications(idsArray);

            NotificationsResponse cachedData = await FetchNotifications(CacheFetchingMode.Cache, new DataRange(), RequestPriority.UserInitiated);
            if (cachedData != null)
            {
                cachedData.Items.RemoveAll(i => idsArray.Contains(i.Id));
                // Math.Min keeps each counter from going below zero. For example, deleting 3 when
                // TotalItemsCount is 2 leaves 0.
                cachedData.TotalItemsCount -= Math.Min(idsArray.Length, cachedData.TotalItemsCount);
                int unreadNotificationsDeleted = deletedNotificationsArray.Count(n => !n.IsRead);
                cachedData.TotalUnreadCount -= Math.Min(unreadNotificationsDeleted, cachedData.TotalUnreadCount);
                await cacheService.UpdateCachedData(NotificationsCacheKey, cachedData);

                // Example: with 25 items on the server and 8 left in the cache, 25 > 8 and 8 < 10,
                // so the key is expired.
                if (cachedData.TotalItemsCount > cachedData.Items.Count && cachedData.Items.Count < MinNumberOfItemsToAutoRefresh)
                {
                    //We need to refresh cache if there is more available and we don't have enough to show it after the deletion
                    await cacheService.ExpireCacheKey(NotificationsCacheKey);
                }
            }
        }

        public async Task HandleNotificationReceived(Notification notification)
        {
            NotificationsResponse cachedData = await FetchNotifications(CacheFetchingMode.Cache, new DataRange(), RequestPriority.UserInitiated);
            if (cachedData != null)
            {
                if (notification == null)
                {
                    //We didn't receiveve a notification o details, just that something is new
                    cachedData.TotalItemsCount++;
                    // The counters are saved before the key is expired, so listeners see the new
                    // counts before the list reloads.
                    cachedData.TotalUnreadCount++;
                    await cacheService.UpdateCachedData(NotificationsCacheKey, cachedData);
                    //expired cache to refresh the notifications list on next open
                    await cacheService.ExpireCacheKey(NotificationsCacheKey);
                }
                else if (!cachedData.Items.Any(n => n.Id == notification.Id))
                {
                    //Notification is new
                    cachedData.Items.Insert(0, notification);
                    // Reached only when no cached item has the same Id, so a repeated delivery
                    // changes no counters.
                    cachedData.TotalItemsCount++;
                    cachedData.TotalUnreadCount++;
                    await cacheService.UpdateCachedData(NotificationsCacheKey, cachedData);
                }
            }
        }

        public async Task Clear()
        {
            // Removes the cached list entirely; there is no cached data to return until a fetch
            // stores it again.
            await cacheService.DeleteCacheKey(NotificationsCacheKey);
        }
    }
}
