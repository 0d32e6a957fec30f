/*
 * Drives a paged list screen. Subclasses supply items through PerformRequest, and each first-page
 * response is wrapped in a ProxyCollection built with ConvertItem and ConvertItemBack, then handed
 * to DataStatus. A change of DataStatus.Data in turn refreshes Items, resets the load-more state
 * and calls OnItemsChanged. LoadData either makes a plain request or runs a cache-aware flow,
 * depending on Settings.UseCache. Every request takes a token from the ParallelRequestManager, and
 * ApplyResults drops any result whose token is no longer actual. LoadMoreData appends later pages
 * to the proxy's LoadedMoreItems, using the visible item count as the offset. Automatic loading on
 * Init and navigation is gated by CanLaunchAutoLoading.
 */
using BaseTools.Core.Common;
using BaseTools.Core.DI;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels.Common
{
    public abstract class CollectionViewModel<TItem, TItemViewModel> : ViewModelBase
    {
        #region Fields

        private readonly ISnackbarService _snackbarService;
        /// <summary>
        /// Hands out a RequestToken per request; results are checked against IsRequestActual, and
        /// Reset calls InvalidateCurrentRequest so that pending responses are ignored.
        /// </summary>
        private ParallelRequestManager _requestManager = new ParallelRequestManager();
        private bool _isLoadingMore;
        /// <summary>
        /// Starts true, but CanLoadMoreData also needs at least one item, so load more is not
        /// offered before a first page arrives.
        /// </summary>
        private bool _hasMoreItems = true;
        private int? _totalCount;
        /// <summary>
        /// Token of the last request that ApplyResults accepted without an exception. Its TimeStamp
        /// drives the MinRefreshInterval check, and null lets auto refresh run at once.
        /// </summary>
        private RequestToken _lastSuccessfulRequest;
        /// <summary>
        /// Set by EnqueueUpdate; it makes CanLaunchAutoLoading return true even during loading,
        /// until a successful ApplyResults clears it.
        /// </summary>
        private bool _isUpdationEnqueued;
        private CollectionViewModelSettings _settings;
        private ProxyCollection<TItem, TItemViewModel> _proxyCollection;
        /// <summary>
        /// The API collection behind the current proxy, compared by reference so that an identical
        /// response does not rebuild the proxy.
        /// </summary>
        private ICollection<TItem> _realCollection;

        #endregion

        #region Convertation

        /// <summary>
        /// Converts API model to view model
        /// </summary>
        protected abstract TItemViewModel ConvertItem(TItem item);

        /// <summary>
        /// Converts view model back to API model
        /// </summary>
        protected virtual TItem ConvertItemBack(TItemViewModel item)
        {
            // Passed to every ProxyCollection as the back converter, so any conversion from view
            // model to API model throws unless a subclass overrides this.
            throw new NotSupportedException("Converting back is not supported");
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates view model
        /// </summary>
        public CollectionViewModel()
            : this(ServiceFactory.Instance.Resolve<ISnackbarService>())
        {
        }

        /// <summary>
        /// Creates view model
        /// </summary>
        public CollectionViewModel(ISnackbarService snackbarService)
        {
            // May be null; OnRefreshingErrorChanged then shows no snackbar.
            _snackbarService = snackbarService;

            // Goes through the Settings setter, which subscribes to setting changes and copies
            // UseCancellationTokens into _requestManager; the field initializer has already
            // created that manager.
            this.Settings = new CollectionViewModelSettings();

            LoadMoreCommand = new ActionCommand(LoadMoreData, CanLoadMoreData)
            {
                ShouldLockWhileExecuting = false,
            };

            RefreshCommand = new ActionCommand(RefreshData, CanRefresh)
            {
                ShouldLockWhileExecuting = false,
            };

            RetryCommand = new ActionCommand(RetryDataLoading)
            {
                ShouldLockWhileExecuting = false,
            };

            OpenItemCommand = new ActionCommand<TItemViewModel>(OpenItemAsync);

            // Both the initial-load error and the refreshing error of DataStatus retry through
            // RetryCommand. The two subscriptions route Data changes to Items and refresh errors
            // to the snackbar.
            DataStatus = new DataStatusViewModel<IList<TItemViewModel>>(this.RetryCommand);
            this.DataStatus.PropertyChanged += OnDataStatusPropertyChanged;
            this.DataStatus.RefreshingError.PropertyChanged += OnRefreshingErrorChanged;

            // Load-more failures are kept apart from DataStatus errors, and retrying them reruns
            // LoadMoreCommand.
            LoadingMoreError = new ErrorViewModel()
            {
                RetryCommand = this.LoadMoreCommand,
            };
        }

        #endregion

        #region Settings

        public CollectionViewModelSettings Settings
        {
            get { return _settings; }
            protected set
            {
                if (_settings != value)
                {
                    // Unhooks the old settings object so its later changes no longer reach the
                    // request manager.
                    if (_settings != null)
                        _settings.PropertyChanged -= OnSettingsPropertyChanged;

                    _settings = value;

                    if (_settings != null)
                        _settings.PropertyChanged += OnSettingsPropertyChanged;

                    this.OnPropertyChanged(nameof(Settings));
                    // Reads Settings.UseCancellationTokens, so Settings must not be set to null.
                    OnSettingsChanged();
                }
            }
        }

        private void OnSettingsChanged()
        {
            this._requestManager.UseCancellationTokens = Settings.UseCancellationTokens;
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CollectionViewModelSettings.UseCancellationTokens))
                this._requestManager.UseCancellationTokens = Settings.UseCancellationTokens;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Command for loading additional items
        /// </summary>
        public ActionCommand LoadMoreCommand { get; private set; }

        /// <summary>
        /// Command for refreshing data
        /// </summary>
        public ActionCommand RefreshCommand { get; private set; }

        /// <summary>
        /// Command for retrying data loading
        /// </summary>
        public ActionCommand RetryCommand { get; private set; }

        /// <summary>
        /// Gets or sets event handler called when item is opened
        /// </summary>
        public ICommand OpenItemCommand { get; protected set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets data models that user can see
        /// </summary>
        public IList<TItemViewModel> Items => DataStatus.Data;

        /// <summary>
        /// Gets or sets flag indicating whether requester has more items that can be loaded
        /// </summary>
        public bool HasMoreItems
        {
            get { return _hasMoreItems; }
            set { SetProperty(ref _hasMoreItems, value); }
        }

        /// <summary>
        /// Gets or sets flag indicating loading of additional data
        /// </summary>
        public bool IsLoadingMore
        {
            get { return _isLoadingMore; }
            set { SetProperty(ref _isLoadingMore, value); }
        }

        /// <summary>
        /// Gets total amount of items op server side.
        /// WARNING: Not all models supports that feature so total count would be NULL
        /// </summary>
        public int? TotalCount
        {
            get { return _totalCount; }
            set { SetProperty(ref _totalCount, value); }
        }

        /// <summary>
        /// Gets view model with state of data
        /// </summary>
        public DataStatusViewModel<IList<TItemViewModel>> DataStatus { get; set; }

        #endregion

        /// <summary>
        /// Tells view model to reload data if current request is succeeded
        /// </summary>
        public void EnqueueUpdate()
        {
            // Clearing the last successful token as well means the interval check also treats the
            // data as stale.
            _isUpdationEnqueued = true;
            _lastSuccessfulRequest = null;
        }

        private void OnDataStatusPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new Data object means a new first page, so any load-more state tied to the old
            // list is reset. LoadMoreData also detects this by comparing Items references.
            if (e.PropertyName == nameof(DataStatus.Data))
            {
                OnPropertyChanged(nameof(this.Items));
                this.IsLoadingMore = false;
                this.LoadingMoreError.ClearError();
                OnItemsChanged();
            }

            if (e.PropertyName == nameof(DataStatus.IsInitiallyLoading))
            {
                // CanRefresh depends on IsInitiallyLoading.
                this.RefreshCommand.NotifyCanExecuteChanged();
            }
        }

        protected virtual void OnItemsChanged()
        {

        }

        #region Loading

        /// <summary>
        /// Loads on init only when AutoLoading.CanLoadInitially allows it, and even then only if
        /// CanLaunchAutoLoading agrees.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            await LoadDataInitiallyIfRequired();
        }

        protected override async void OnNavigatedToView()
        {
            base.OnNavigatedToView();
            // Each return to the view reruns the auto-load checks, which is how stale data gets
            // refreshed.
            await LoadDataIfRequired();
        }

        protected virtual async Task RetryDataLoading()
        {
            this.OnReloadRequestedByUser();
            // Forces real data and keeps the loading state for at least 500 ms, even when the
            // request fails at once.
            await LoadData(TimeSpan.FromMilliseconds(500), true);
        }

        protected override async void RetryApiRequestAsync()
        {
            base.RetryApiRequestAsync();
            await LoadData();
        }

        protected virtual async Task LoadDataIfRequired()
        {
            if (CanLaunchAutoLoading())
                await LoadData();
        }

        protected virtual async Task LoadDataInitiallyIfRequired()
        {
            if (Settings.AutoLoading.CanLoadInitially)
                await LoadDataIfRequired();
        }

        /// <summary>
        /// The checks run in order. An enqueued update wins even while loading. Otherwise nothing
        /// starts while loading, and anything not yet loaded is loaded. Loaded data is refreshed
        /// only if auto refresh is enabled, no load-more pages were appended, and the last success
        /// is older than MinRefreshInterval. Example: with a 5-minute interval, a success 4 minutes
        /// ago returns false and one 6 minutes ago returns true.
        /// </summary>
        private bool CanLaunchAutoLoading()
        {
            // Fst check
            if (_isUpdationEnqueued)
                return true;

            // Second check
            if (this.DataStatus.IsLoading)
                return false;

            // Next checks
            if (!DataStatus.IsDataLoaded)
                return true;

            // Next check
            if (!Settings.AutoLoading.CanAutoRefresh)
                return false;

            // Next check
            if (_proxyCollection?.LoadedMoreItems.Count > 0)
                return false;

            // Next checks
            if (_lastSuccessfulRequest == null)
                return true;

            // Next check
            if (_lastSuccessfulRequest.TimeStamp + Settings.AutoLoading.MinRefreshInterval < DateTime.UtcNow)
                return true;

            return false;
        }

        /// <summary>
        /// Resets all data and loads it again
        /// </summary>
        public async Task Reload()
        {
            // After Reset, nothing is loading and nothing is loaded, so LoadDataIfRequired goes on
            // to load whenever the view model is active.
            this.Reset();

            if (IsViewModelActive)
                await LoadDataIfRequired();
        }

        #endregion Loading

        #region Loading

        protected Task LoadData()
        {
            return LoadData(TimeSpan.Zero, false);
        }

        protected virtual async Task LoadData(TimeSpan minRequestDuration, bool isRefreshForced)
        {
            // The forced-refresh flag only matters in the cache path; the plain path always
            // requests fresh data.
            if (Settings.UseCache)
                await LoadDataFromCache(minRequestDuration, isRefreshForced);
            else
                await LoadDataSimple(minRequestDuration);
        }

        protected virtual async Task LoadDataSimple(TimeSpan minRequestDuration)
        {
            // The token is taken before anything else so that its cancellation token can travel
            // with the request.
            var token = this._requestManager.StartRequest();

            var requestData = new CollectionRequestSettings()
            {
                Range = new DataRange()
                {
                    ItemsCount = Settings.ItemsCount,
                },
                CancellationToken = token.CancellationToken,
            };

            // The delay starts before the request, so the minimum duration overlaps the request
            // time rather than adding to it. With 500 ms minimum and a 200 ms request, results
            // apply after about 500 ms.
            Task waiting = Task.FromResult(false);
            if (minRequestDuration > TimeSpan.Zero)
                waiting = Task.Delay(minRequestDuration);

            // StartLoading decides whether this is an initial load, a pull-to-refresh or a silent
            // refresh.
            DataStatus.StartLoading();

            // Starts as the current list, so a failed request hands back what is already shown.
            var data = this.DataStatus.Data;
            Exception exception = null;
            int? totalCountNew = null;
            try
            {
                var result = await PerformRequestWithTotalDataCount(requestData);
                totalCountNew = result.TotalItemsCount;
                data = ConvertToProxyCollection(result.Items, token);
            }
            catch (TaskCanceledException) when (!token.IsRequestActual)
            {
                // A request cancelled by a newer one is invalidated so ApplyResults ignores it and
                // no error is shown.
                token.Invalidate();
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            await waiting;

            // Does nothing if a newer request or a Reset made this token stale.
            this.ApplyResults(requestData, token, data, exception, totalCountNew);
        }

        private IList<TItemViewModel> ConvertToProxyCollection(ICollection<TItem> apiCollection, RequestToken requestToken)
        {
            // A stale response keeps the current proxy, or the current Items when no proxy exists
            // yet.
            if (!requestToken.IsRequestActual)
                return _proxyCollection ?? Items;

            // Don't do anything if response is the same
            if (_realCollection == apiCollection)
                return _proxyCollection ?? Items;

            _realCollection = apiCollection;

            // Copies the items unless binding directly, so later changes to the API collection
            // object do not show through the proxy.
            if (!this.Settings.BindDirectlyToCollection)
                apiCollection = new List<TItem>(apiCollection);

            // Each new response gets an empty ObservableCollection for load-more pages, so pages
            // appended earlier are dropped.
            _proxyCollection = new ProxyCollection<TItem, TItemViewModel>(apiCollection, new ObservableCollection<TItem>(), ConvertItem, ConvertItemBack);
            return _proxyCollection;
        }

        protected virtual async Task LoadDataFromCache(TimeSpan minRequestDuration, bool isForcedRefresh)
        {
            var isInitialLoading = !DataStatus.IsDataLoaded;
            // Cache behaviour for the first load differs from that for later updates, depending on
            // whether data was loaded before.
            var loadingSettings = isInitialLoading ? Settings.CacheSettings.InitialLoading : Settings.CacheSettings.Updating;

            if (loadingSettings.IsPreloadingFromCacheEnabled)
                await RefreshViaLatestCacheData();

            if (!isForcedRefresh && loadingSettings.IsRealDataRequested)
                isForcedRefresh = true;

            var token = this._requestManager.StartRequest();
            Task waiting = Task.FromResult(false);
            if (minRequestDuration > TimeSpan.Zero)
                waiting = Task.Delay(minRequestDuration);

            DataStatus.StartLoading();
            var requestData = new CollectionRequestSettings()
            {
                Range = new DataRange()
                {
                    ItemsCount = Settings.ItemsCount,
                },
                CancellationToken = token.CancellationToken,
                CacheMode = CacheFetchingMode.ActualCacheThenRealData,
            };

            // The default asks for fresh cache and then real data; a forced refresh skips straight
            // to real data.
            if (isForcedRefresh)
                requestData.CacheMode = CacheFetchingMode.RealData;

            var data = DataStatus.Data;
            Exception exception = null;
            int? totalCountNew = null;

            CollectionResponse<TItem> response = null;
            try
            {
                response = await PerformRequestWithTotalDataCount(requestData);
            }
            catch (TaskCanceledException) when (!token.IsRequestActual)
            {
                token.Invalidate();
            }
            catch (Exception ex)
            {
                // When the real request fails, the exception is kept and a cache-only request is
                // tried. If that returns items, ApplyResults gets both. SetResult then marks the
                // data loaded and shows the exception as a RefreshingError, so the cached list
                // appears with a refresh error instead of an error screen.
                exception = ex;
                requestData.CacheMode = CacheFetchingMode.Cache;
                try
                {
                    response = await PerformRequestWithTotalDataCount(requestData);
                }
                catch (Exception)
                {
                    // Don't care
                }
            }

            await waiting;
            // A null response or null items leaves the previously shown data in place.
            if (response?.Items != null)
            {
                totalCountNew = response.TotalItemsCount;
                data = ConvertToProxyCollection(response.Items, token);
            }

            this.ApplyResults(requestData, token, data, exception, totalCountNew);
        }

        protected void ApplyResults(CollectionRequestSettings requestData, RequestToken token, IList<TItemViewModel> data, Exception exception, int? totalCountNew)
        {
            // A stale result is dropped entirely, including its exception.
            if (!token.IsRequestActual)
                return;

            UpdateLoadMoreStatus(requestData.Range, data.Count, totalCountNew);

            // SetResult returns true only when there was no exception. Only then is the request
            // recorded as the last success and the enqueued update cleared.
            if (DataStatus.SetResult(data, exception))
            {
                this._lastSuccessfulRequest = token;
                this._isUpdationEnqueued = false;
            }

            var keepTotalCount = false;

            // Keeps the previous TotalCount when the refresh failed, since the new count may not
            // match the data shown.
            if (DataStatus.RefreshingError.HasError)
            {
                // We don't have to show this number because refreshing is failed
                // So we hope this number is unactual
                keepTotalCount = true;
            }

            if (!keepTotalCount)
                this.TotalCount = totalCountNew;

            LoadMoreCommand.NotifyCanExecuteChanged();
        }

        protected virtual async Task RefreshViaLatestCacheData()
        {
            // Skips when any loading is already running.
            if (DataStatus.IsLoading)
                return;

            // Marks a silent refresh, so IsLoading becomes true and blocks CanLaunchAutoLoading
            // for the duration.
            DataStatus.IsRefresingSilently = true;

            var token = this._requestManager.StartRequest();
            var requestData = new CollectionRequestSettings()
            {
                Range = new DataRange()
                {
                    ItemsCount = Settings.ItemsCount,
                },
                CancellationToken = token.CancellationToken,
                CacheMode = CacheFetchingMode.Cache,
            };

            CollectionResponse<TItem> response = null;
            try
            {
                response = await PerformRequestWithTotalDataCount(requestData);
            }
            catch (Exception)
            {
                return;
            }

            if (!token.IsRequestActual)
                return;

            DataStatus.IsRefresingSilently = false;

            if (response?.Items == null)
                return;

            // Don't do anything if response is the same
            if (_realCollection == response.Items)
                return;

            var data = ConvertToProxyCollection(response.Items, token);

            // Passes no exception, so a cache read counts as a successful request for the
            // MinRefreshInterval check.
            this.ApplyResults(requestData, token, data, null, response.TotalItemsCount);
        }

        /// <summary>
        /// Clears all data and resetes all settings and current request
        /// </summary>
        public void Reset()
        {
            // Clear puts Data back to its default, which raises the Data change and resets
            // load-more state through OnDataStatusPropertyChanged.
            DataStatus.Clear();

            this.IsLoadingMore = false;
            this.LoadingMoreError.ClearError();
            // Results of a request still in flight are ignored once they arrive.
            this._requestManager.InvalidateCurrentRequest();

            this._lastSuccessfulRequest = null;
            this._realCollection = null;
            this._proxyCollection = null;
            this.HasMoreItems = true;
            this.TotalCount = null;

            LoadMoreCommand.NotifyCanExecuteChanged();
        }

        #endregion Loading

        #region Requesting

        protected virtual async Task<CollectionResponse<TItem>> PerformRequestWithTotalDataCount(CollectionRequestSettings request)
        {
            var items = await PerformRequest(request);

            // Not all grids supports this
            var totalCount = request.Range.Offset;
            if (items != null)
                totalCount += items.Count;

            return new CollectionResponse<TItem>()
            {
                Items = items,
                TotalItemsCount = totalCount,
            };
        }

        public virtual Task<ICollection<TItem>> PerformRequest(CollectionRequestSettings request)
        {
            // Returns an empty list unless a subclass overrides it, so a plain instance loads as
            // empty.
            return Task.FromResult<ICollection<TItem>>(new List<TItem>());
        }

        #endregion Requesting

        #region RefreshData

        protected virtual async Task RefreshData()
        {
            this.OnReloadRequestedByUser();

            // Set before LoadData so that StartLoading keeps the pull-to-refresh state when data
            // is already loaded.
            this.DataStatus.IsRefreshing = true;
            await LoadData(TimeSpan.Zero, true);
        }

        private bool CanRefresh()
        {
            // Refresh is not offered during the first load.
            return !this.DataStatus.IsInitiallyLoading;
        }

        /// <summary>
        /// Occurs when user made some action that forced data to be reloaded.
        /// You can use this event to reset current position in the list.
        /// </summary>
        public event EventHandler ReloadRequested;

        private void OnReloadRequestedByUser()
        {
            ReloadRequested?.Invoke(this, EventArgs.Empty);
        }

        private void OnRefreshingErrorChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!IsViewModelActive)
                return;

            // Requires the setting to allow it and a snackbar service.
            if (!Settings.CanShowRefresingErrorInSnackbar || this._snackbarService == null)
                return;

            // DisplayError raises HasError on every call, including clears; checking HasError
            // filters out the clears, so a snackbar appears each time a refresh error is
            // displayed.
            if (e.PropertyName == nameof(ErrorViewModel.HasError) && DataStatus.RefreshingError.HasError)
            {
                var ex = DataStatus.RefreshingError.Exception;
                var message = SnackbarErrorMessageUtility.GetErrorMessage(ex);

                _snackbarService.ShowSnackbar(message, App.MainRedColor, true, 4500);
            }
        }

        #endregion RefreshData

        #region LoadMore

        private bool CanLoadMoreData()
        {
            // Needs at least one visible item, a possible next page and no load-more already
            // running.
            return Items.Count > 0 && _hasMoreItems && !IsLoadingMore;
        }

        /// <summary>
        /// Loads more items
        /// </summary>
        private async Task LoadMoreData()
        {
            IsLoadingMore = true;
            this.LoadingMoreError.ClearError();
            LoadMoreCommand.NotifyCanExecuteChanged();

            // The reference is captured so that a result arriving after a refresh or Reset
            // replaced Items can be discarded at the check below.
            var visibleItems = this.Items;
            var requestData = new CollectionRequestSettings()
            {
                Range = new DataRange()
                {
                    Offset = visibleItems.Count,
                    ItemsCount = Settings.ItemsCount,
                }
            };

            ICollection<TItem> data = new TItem[0];
            Exception exception = null;
            int? totalCount = null;

            try
            {
                var response = await PerformRequestWithTotalDataCount(requestData);
                totalCount = response.TotalItemsCount;
                data = response.Items;
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            // Items was replaced while the request ran, so this page belongs to an outdated list.
            if (Items != visibleItems)
                return;

            if (exception == null)
            {
                foreach (var apiModel in data)
                    _proxyCollection.LoadedMoreItems.Add(apiModel);

                // No total is passed here, so only whether the page came back full decides
                // HasMoreItems.
                UpdateLoadMoreStatus(requestData.Range, data.Count, null);

                this.TotalCount = totalCount;
            }
            else
            {
                // HasMoreItems stays as it was, so the user can retry through LoadingMoreError.
                this.LoadingMoreError.DisplayError(exception);
            }

            IsLoadingMore = false;
            LoadMoreCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Gets error that occurred during data loading
        /// </summary>
        public ErrorViewModel LoadingMoreError { get; private set; }

        private void UpdateLoadMoreStatus(DataRange range, int loadedCount, int? totalCountNew)
        {
            // A full page suggests more items. Otherwise a known total of at least one page still
            // allows more. Example with ItemsCount 40: 40 returned gives true, and 25 returned
            // gives false unless the total is 40 or more.
            var hasMoreItems = loadedCount >= range.ItemsCount;
            if (!hasMoreItems && totalCountNew.HasValue)
                hasMoreItems = totalCountNew.Value >= range.ItemsCount;

            this.HasMoreItems = hasMoreItems;
            LoadMoreCommand.NotifyCanExecuteChanged();
        }

        #endregion LoadMore

        #region Item

        protected virtual Task OpenItemAsync(TItemViewModel item)
        {
            // Does nothing unless overridden.
            return Task.FromResult(false);
        }

        #endregion
    }

    public class CollectionViewModelSettings : ItemViewModelSettings
    {
        /// <summary>
        /// By default the proxy wraps the API collection object itself rather than a copy.
        /// </summary>
        public bool BindDirectlyToCollection { get; set; } = true;

        public int ItemsCount { get; set; } = 40;

        public CollectionViewModelSettings()
        {
            // The constructor body runs after the initializer, so the page size comes from
            // DataRange's default rather than 40.
            this.ItemsCount = new DataRange().ItemsCount;
        }
    }
}
