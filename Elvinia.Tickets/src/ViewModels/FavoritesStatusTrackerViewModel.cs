/*
 * Mirrors the account watchlist into one set of favorite item ids per WatchlistCollectionKind. It
 * keeps the IsFavorite flag of every registered ItemFavoritesStatus in step with those sets. When
 * the account service reports a watchlist update, a cache refresh replaces the data. The Watchlist
 * setter then rewires change handlers and rebuilds both sets. Add, remove and reset events on the
 * watchlist's Movies and Events collections update the sets incrementally. Callers register
 * collections under a key with TrackFavoriteStatus and release them with
 * CancelTrackingFavoriteStatus using the same key. Changes in those collections are pushed back
 * through a private wrapper.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using BaseTools.Core.Utility;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels
{
    public class FavoritesStatusTrackerViewModel : ItemViewModel<Watchlist>
    {
        protected readonly IAccountService AccountService;

        private Watchlist _watchlist;
        /// <summary>
        /// One set per enum value, indexed by the kind's numeric value, so this relies on
        /// WatchlistCollectionKind values running from 0 to count-1.
        /// </summary>
        private HashSet<string>[] _favoriteIds;
        /// <summary>
        /// Tracked collections keyed by the caller's key object; registering under an existing key
        /// reuses its entry.
        /// </summary>
        private readonly Dictionary<object, TrackedCollection> _trackedItems = new Dictionary<object, TrackedCollection>();

        public FavoritesStatusTrackerViewModel(IAccountService accountService)
        {
            // Starting from an empty default watchlist means _watchlist is non-null before any
            // data arrives.
            DataStatus.DefaultValue = new Watchlist();
            _watchlist = DataStatus.DefaultValue;

            AccountService = accountService;
            AccountService.WatchlistUpdated += OnWatchlistUpdated;

            Settings.UseCache = true;
            _favoriteIds = Enum.GetValues(typeof(WatchlistCollectionKind)).Cast<WatchlistCollectionKind>().Select((i) => new HashSet<string>()).ToArray();
        }

        private void OnWatchlistUpdated(object sender, EventArgs e)
        {
            // The refresh is posted to the main thread and runs after this handler has returned.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await TryRefreshViaLatestCacheData();
            });
        }

        protected override async Task LoadData(TimeSpan minRequestDuration, bool isRefreshForced)
        {
            // When not logged in, nothing is requested, so the sets keep whatever they held
            // before.
            if (!AccountService.IsLoggedIn)
                return;
            await base.LoadData(minRequestDuration, isRefreshForced);
        }

        public override async Task<Watchlist> PerformRequest(RequestSettings request)
        {
            return await AccountService.FetchWatchlist(request.CacheMode);
        }

        protected override void OnDataChanged()
        {
            base.OnDataChanged();
            Watchlist = Data;
        }

        private Watchlist Watchlist
        {
            get => _watchlist;
            set
            {
                var oldValue = _watchlist;
                // A null value is replaced with the default watchlist. The old collections are
                // unhooked before the new ones are hooked, so events from a replaced watchlist no
                // longer reach this tracker.
                value = value ?? DataStatus.DefaultValue;

                if (SetProperty(ref _watchlist, value))
                {
                    if (oldValue != null)
                    {
                        oldValue.Events.CollectionChanged -= OnEventsCollectionChanged;
                        oldValue.Movies.CollectionChanged -= OnMoviesCollectionChanged;
                    }

                    if (_watchlist != null)
                    {
                        _watchlist.Events.CollectionChanged += OnEventsCollectionChanged;
                        _watchlist.Movies.CollectionChanged += OnMoviesCollectionChanged;
                    }
                    // Both sets are rebuilt from scratch here, because incremental events from the
                    // old watchlist no longer apply.
                    OnCollectionReset(_watchlist.Movies, WatchlistCollectionKind.Movie);
                    OnCollectionReset(_watchlist.Events, WatchlistCollectionKind.Event);
                }
            }
        }

        private void OnMoviesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnWatchlistCollectionChanged(WatchlistCollectionKind.Movie, sender, e);
        }

        private void OnEventsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnWatchlistCollectionChanged(WatchlistCollectionKind.Event, sender, e);
        }

        private void OnWatchlistCollectionChanged(WatchlistCollectionKind kind, object sender, NotifyCollectionChangedEventArgs e)
        {
            // A reset carries no item lists, so the set is rebuilt from the collection itself.
            // Otherwise new ids are added before old ids are removed; a replace of X by Y adds Y,
            // then removes X.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                OnCollectionReset((IEnumerable<WatchlistItem>)sender, kind);
            }
            else
            {
                if (e.NewItems != null && e.NewItems.Count > 0)
                {
                    OnItemsAddedToWatchlist(kind, e.NewItems.Cast<WatchlistItem>().Select(i => i.ItemId).ToArray());
                }
                if (e.OldItems != null && e.OldItems.Count > 0)
                {
                    OnItemsRemovedFromWatchlist(kind, e.OldItems.Cast<WatchlistItem>().Select(i => i.ItemId).ToArray());
                }
            }
        }
        private HashSet<string> GetFavoriteIdMap(WatchlistCollectionKind kind)
        {
            return _favoriteIds[(int)kind];
        }

        public bool IsFavorite(WatchlistCollectionKind kind, string itemId)
        {
            return GetFavoriteIdMap(kind).Contains(itemId);
        }

        /// <summary>
        /// Clears and refills the live set, then refreshes only the tracked collections of this
        /// kind.
        /// </summary>
        private void OnCollectionReset(IEnumerable<WatchlistItem> items, WatchlistCollectionKind kind)
        {
            var favoriteIds = GetFavoriteIdMap(kind);
            favoriteIds.Clear();
            favoriteIds.UnionWith(items.Select(i => i.ItemId));
            UpdateItemsStatus(kind);
        }

        private void OnItemsAddedToWatchlist(WatchlistCollectionKind kind, IEnumerable<string> addedItems)
        {
            var favoriteIds = GetFavoriteIdMap(kind);
            foreach (var id in addedItems)
            {
                favoriteIds.Add(id);
            }
            UpdateItemsStatus(kind);
        }

        private void OnItemsRemovedFromWatchlist(WatchlistCollectionKind kind, IEnumerable<string> removedItems)
        {
            var favoriteIds = GetFavoriteIdMap(kind);
            foreach (var id in removedItems)
            {
                favoriteIds.Remove(id);
            }
            UpdateItemsStatus(kind);
        }

        /// <summary>
        /// Convenience overload that wraps a single item in a one-element array before registering
        /// it.
        /// </summary>
        public void TrackFavoriteStatus(object collectionKey, ItemFavoritesStatus item)
        {
            TrackFavoriteStatus(collectionKey, new[] { item });
        }

        public void TrackFavoriteStatus(object collectionKey, IEnumerable<ItemFavoritesStatus> items)
        {
            // A new key gets a wrapper whose change events feed OnCollectionChanged. For an
            // existing key only Items is swapped, and the wrapper resubscribes only when the
            // reference differs.
            if (!_trackedItems.TryGetValue(collectionKey, out TrackedCollection trackedItems))
            {
                trackedItems = new TrackedCollection { Items = items };
                trackedItems.CollectionChanged += OnCollectionChanged;
                _trackedItems[collectionKey] = trackedItems;
            }
            trackedItems.Items = items;
            // Flags are applied immediately from the current sets, and then data is loaded if
            // still required.
            UpdateItemsStatus(items);
            LoadDataIfRequired();
        }

        public void CancelTrackingFavoriteStatus(object collectionKey)
        {
            // Unknown keys are ignored. The wrapper is unhooked and dropped, but it stays
            // subscribed to its source collection.
            if (_trackedItems.TryGetValue(collectionKey, out TrackedCollection trackedItems))
            {
                trackedItems.CollectionChanged -= OnCollectionChanged;
                _trackedItems.Remove(collectionKey);
            }
        }

        /// <summary>
        /// Forwards change events of the tracked source, when it implements
        /// INotifyCollectionChanged, with itself as sender so that the handler can reach the
        /// current Items.
        /// </summary>
        private class TrackedCollection
        {
            private IEnumerable<ItemFavoritesStatus> _items;
            public object Key { get; set; }
            public IEnumerable<ItemFavoritesStatus> Items
            {
                get => _items;
                set
                {
                    if (!ReferenceEquals(_items, value))
                    {
                        if (_items is INotifyCollectionChanged inot)
                        {
                            inot.CollectionChanged -= InternalCollectionChanged;
                        }
                        _items = value;
                        if (_items is INotifyCollectionChanged inot1)
                        {
                            inot1.CollectionChanged += InternalCollectionChanged;
                        }
                    }
                }
            }

            private void InternalCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                CollectionChanged?.Invoke(this, e);
            }

            public event NotifyCollectionChangedEventHandler CollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var trackedCollection = ((TrackedCollection)sender);
            // On reset every tracked item is re-evaluated; for other actions only newly added
            // items are, and removed items keep their last flag.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                UpdateItemsStatus(trackedCollection.Items);
            }
            else
            {
                if (e.NewItems != null)
                {
                    UpdateItemsStatus(e.NewItems.Cast<ItemFavoritesStatus>());
                }
            }
        }

        /// <summary>
        /// A tracked collection is matched to a kind by its first item only; empty collections are
        /// skipped. Example: after a movie id is added, only collections whose first item has Kind
        /// Movie are refreshed.
        /// </summary>
        private void UpdateItemsStatus(WatchlistCollectionKind kind)
        {
            foreach (var trackedCollection in _trackedItems.Values)
            {
                var tracked = trackedCollection.Items.FirstOrDefault();
                if (tracked != null && tracked.Kind == kind)
                {
                    UpdateItemsStatus(trackedCollection.Items);
                }
            }
        }

        public void UpdateItemsStatus(IEnumerable<ItemFavoritesStatus> items)
        {
            foreach (var item in items)
            {
                UpdateItemStatus(item);
            }
        }

        public void UpdateItemStatus(ItemFavoritesStatus item)
        {
            // Does nothing until the watchlist has loaded, so flags are not cleared to false
            // before real data exists; null items are skipped.
            if (DataStatus.IsDataLoaded && item != null)
            {
                item.IsFavorite = IsFavorite(item.Kind, item.ItemId);
            }
        }
    }
}
