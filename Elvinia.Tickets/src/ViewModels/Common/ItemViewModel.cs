/*
 * Base view model that loads one data item of type T and tracks it through DataStatusViewModel.
 * Loading starts on Init and on navigation when CanLaunchAutoLoading allows it, and also through
 * RefreshCommand or RetryCommand. It always goes through LoadData, which picks a plain request or
 * a cache-aware sequence according to Settings.UseCache. Each attempt takes a RequestToken from
 * the shared ParallelRequestManager; starting a new attempt makes older tokens stale, and
 * ApplyResults drops their results. Subclasses supply the data by overriding PerformRequest.
 */
using BaseTools.Core.DI;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Services;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Elvinia.Tickets.ViewModels.Common
{
    public abstract class ItemViewModel<T> : ViewModelBase
	{
        #region Fields

        private readonly ISnackbarService _snackbarService;
        private readonly ParallelRequestManager _requestManager = new ParallelRequestManager();

        /// <summary>
        /// Token of the last attempt whose result SetResult accepted. Its TimeStamp drives the
        /// minimum refresh interval, and null lets the next auto-load through.
        /// </summary>
        private RequestToken _lastSuccessfulRequest;
        /// <summary>
        /// Set by EnqueueUpdate. It forces the next auto-load even while a load is running, and it
        /// is cleared only when a result is accepted.
        /// </summary>
        private bool _isUpdationEnqueued;
        private ItemViewModelSettings _settings;

        /// <summary>
        /// The most actual of the data requested from the server only. Field content is cleared after view model's deinitialization.
        /// </summary>
        private T _displayedCachedData;

        #endregion



        #region Properties

        public ItemViewModelSettings Settings
        {
            get => _settings;
            // Moves the PropertyChanged subscription from the old settings object to the new one,
            // so a replaced object no longer reaches the request manager. It then pushes the new
            // UseCancellationTokens value into the manager.
            protected set
            {
                if (_settings != value)
                {
                    if (_settings != null)
                        _settings.PropertyChanged -= OnSettingsPropertyChanged;
                    _settings = value;
                    if (_settings != null)
                        _settings.PropertyChanged += OnSettingsPropertyChanged;

                    OnPropertyChanged(nameof(Settings));
                    OnSettingsChanged();
                }
            }
        }

        public ActionCommand RefreshCommand { get; }

        public ActionCommand RetryCommand { get; }

        /// <inheritdoc cref="DataStatus.Data"/>
        public T Data 
        { 
            get => DataStatus.Data;
            set => DataStatus.Data = value;
        }

        /// <inheritdoc cref="DataStatus"/>
        public DataStatusViewModel<T> DataStatus
        {
            get;
        }

        #endregion



        #region Constructor

        protected ItemViewModel() : this(ServiceFactory.Instance.Resolve<ISnackbarService>()) 
		{
		}

		protected ItemViewModel(ISnackbarService snackbarService)
		{
            _snackbarService = snackbarService;

            // Assigned before the commands and DataStatus are created, so OnSettingsChanged copies
            // its cancellation mode into the request manager at construction.
            Settings = new ItemViewModelSettings();

            RefreshCommand = new ActionCommand(RefreshData, CanRefresh) { ShouldLockWhileExecuting = false };
            RetryCommand = new ActionCommand(RetryDataLoading) {  ShouldLockWhileExecuting = false };
            DataStatus = new DataStatusViewModel<T>(RetryCommand);
            DataStatus.PropertyChanged += OnDataStatusPropertyChanged;
            DataStatus.DataChanged += OnDataChanged;
            DataStatus.RefreshingError.PropertyChanged += OnRefreshingErrorChanged;
        }

        private void OnSettingsChanged()
        {
            _requestManager.UseCancellationTokens = Settings.UseCancellationTokens;
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ItemViewModelSettings.UseCancellationTokens))
                _requestManager.UseCancellationTokens = Settings.UseCancellationTokens;
        }

        private void OnRefreshingErrorChanged(object sender, PropertyChangedEventArgs e)
        {
            // A snackbar appears only while the view model is active, the settings allow it and a
            // snackbar service is present. It appears only for HasError changes that leave it
            // true, so clearing an error shows nothing.
            if (!IsViewModelActive) return;

            if (!Settings.CanShowRefresingErrorInSnackbar || _snackbarService == null)
                return;

            if (e.PropertyName == nameof(DataStatus.RefreshingError.HasError) && DataStatus.RefreshingError.HasError)
            {
                string message = SnackbarErrorMessageUtility.GetErrorMessage(DataStatus.RefreshingError.Exception);
                _snackbarService.ShowSnackbar(message, App.MainRedColor, true, 4500);
            }
        }

        #endregion



        #region Methods

        /// <summary>
        /// Marks the data as stale: the next Init or navigation auto-load runs regardless of
        /// loading state or refresh interval.
        /// </summary>
        public void EnqueueUpdate()
        {
            _isUpdationEnqueued = true;
            _lastSuccessfulRequest = null;
        }

        private void OnDataStatusPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // RefreshCommand can execute only outside initial loading, so its state is
            // re-evaluated whenever IsInitiallyLoading changes.
            if (e.PropertyName == nameof(DataStatus.IsInitiallyLoading))
                RefreshCommand.NotifyCanExecuteChanged();
        }

        private void OnDataChanged(object sender, ValueChangedEventArgs<T> e) => OnDataChanged(e.OldValue, e.NewValue);

        /// <summary>
        /// Overrides should call this base to keep Data change notification; the parameterless
        /// overload is called afterwards as a simpler hook.
        /// </summary>
        protected virtual void OnDataChanged(T oldData, T newData)
        {
            OnPropertyChanged(nameof(Data));
            OnDataChanged();
        }

        protected virtual void OnDataChanged()
        {

        }

        /// <summary>
        /// Init loads only when AutoLoading.CanLoadInitially is set, whereas navigation to the view
        /// loads whenever CanLaunchAutoLoading allows.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            await LoadDataInitiallyIfRequired();
        }

        protected override async void OnNavigatedToView()
        {
            base.OnNavigatedToView();
            await LoadDataIfRequired();
        }

        protected virtual async Task RetryDataLoading()
        {
            // Retry is a forced refresh that keeps DataStatus loading for at least 500 ms before
            // results are applied, even if the request finishes sooner.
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
        /// The checks run in order and the first match wins. An enqueued update always loads, a
        /// running load blocks, missing data loads, disabled auto-refresh blocks, and otherwise the
        /// interval decides. Example: with a MinRefreshInterval of 5 minutes and a last success
        /// stamped at T, a call at T+3 min returns false and a call at T+6 min returns true.
        /// </summary>
        private bool CanLaunchAutoLoading()
        {
            if (_isUpdationEnqueued)
                return true;

            if (DataStatus.IsLoading)
                return false;

            if (!DataStatus.IsDataLoaded)
                return true;

            if (!Settings.AutoLoading.CanAutoRefresh)
                return false;

            if (_lastSuccessfulRequest == null)
                return true;

            // The comparison is strict; with a zero interval (set whenever UseCache is turned on)
            // practically any later call passes.
            if (_lastSuccessfulRequest.TimeStamp + Settings.AutoLoading.MinRefreshInterval < DateTime.UtcNow)
                return true;

            return false;
        }

        /// <summary>
        /// Reset invalidates any running request and clears the data, so a reload goes through the
        /// initial-loading path. While inactive it only clears, leaving loading to the next
        /// navigation.
        /// </summary>
        public async Task Reload()
        {
            Reset();
            if (IsViewModelActive)
                await LoadDataIfRequired();
        }

        protected Task LoadData() => LoadData(TimeSpan.Zero, false);

        protected virtual async Task LoadData(TimeSpan minRequestDuration, bool isRefreshForced)
        {
            if (Settings.UseCache)
                await LoadDataFromCache(minRequestDuration, isRefreshForced);
            else
                await LoadDataSimple(minRequestDuration, isRefreshForced);
        }

        protected virtual async Task LoadDataSimple(TimeSpan minRequestDuration, bool isRefreshForced = false)
        {
            var requestToken = _requestManager.StartRequest();

            var requestData = new RequestSettings()
            {
                CancellationToken = requestToken.CancellationToken,
                IsRefreshForced = isRefreshForced
            };

            // A completed task makes the later await return at once when no minimum duration is
            // asked for.
            Task waiting = Task.FromResult(false);
            if (minRequestDuration > TimeSpan.Zero)
                waiting = Task.Delay(minRequestDuration);

            DataStatus.StartLoading();

            //Data requesting
            T dataResult = DataStatus.Data;
            Exception requestException = null;
            // If the request throws, dataResult keeps the current Data and the exception travels
            // to ApplyResults. A cancellation of an already stale request is swallowed instead.
            try
            {
                dataResult = await PerformRequest(requestData);
            }
            catch (TaskCanceledException) when (!requestToken.IsRequestActual)
            {
                requestToken.Invalidate();  //CancellationToken cannot be used, it is cancelled in this case
            }
            catch (Exception ex)
            {
                requestException = ex;
            }

            await waiting;

            ApplyResults(requestData, requestToken, dataResult, requestException);
        }

        protected virtual async Task LoadDataFromCache(TimeSpan minRequestDuration, bool isForcedRefresh)
        {
            bool isLoadingInitially = !DataStatus.IsDataLoaded;
            var loadingSettings = isLoadingInitially ? Settings.CacheSettings.InitialLoading : Settings.CacheSettings.Updating;

            //Load cache data
            if (loadingSettings.IsPreloadingFromCacheEnabled)
            {
                await TryRefreshViaLatestCacheData();
            }

            if (!isForcedRefresh && loadingSettings.IsRealDataRequested)
                isForcedRefresh = true;

            var requestToken = _requestManager.StartRequest();


            Task waiting = Task.FromResult(false);
            if (minRequestDuration > TimeSpan.Zero)
                waiting = Task.Delay(minRequestDuration);

            DataStatus.StartLoading();

            RequestSettings key = new RequestSettings()
            {
                CancellationToken = requestToken.CancellationToken,
                CacheMode = CacheFetchingMode.ActualCacheThenRealData,
            };


            // With default settings and no forced refresh, the request uses
            // ActualCacheThenRealData. A forced refresh, or IsRealDataRequested for this phase,
            // uses RealData only.
            if (isForcedRefresh)
                key.CacheMode = CacheFetchingMode.RealData;

            //Data requesting
            T dataResult = DataStatus.Data;
            Exception requestException = null;

            try
            {
                dataResult = await PerformRequest(key);
            }
            catch (TaskCanceledException) when (!requestToken.IsRequestActual)
            {
                requestToken.Invalidate();
            }
            catch (Exception ex)
            {
                requestException = ex;
                // On failure the same key is retried in Cache mode, and a non-default cached value
                // replaces dataResult. The original exception is still passed to ApplyResults, and
                // errors from this fallback are ignored.
                key.CacheMode = CacheFetchingMode.Cache;
                try
                {
                    T fallbackResult = await PerformRequest(key);
                    if (!Equals(fallbackResult, default(T)))
                    {
                        dataResult = fallbackResult;
                    }
                }
                catch (Exception)
                {
                }
            }

            await waiting;

            // Remembers what the actual request produced, so TryRefreshViaLatestCacheData can skip
            // re-applying the same cached value later.
            if(requestToken.IsRequestActual)
            {
                _displayedCachedData = dataResult;
            }
            ApplyResults(key, requestToken, dataResult, requestException);
        }

        /// <summary>
        /// Stale results are dropped. Only when SetResult returns true does the token become the
        /// last successful one and an enqueued update count as done.
        /// </summary>
        protected virtual void ApplyResults(RequestSettings requestData, RequestToken token, T data, Exception exception)
        {
            if (!token.IsRequestActual)
                return;

            if (DataStatus.SetResult(data, exception))
            {
                _lastSuccessfulRequest = token;
                _isUpdationEnqueued = false;
            }
        }

        protected virtual async Task TryRefreshViaLatestCacheData()
        {
            // Skipped while a load runs, because starting a request here would supersede that
            // load's token.
            if (DataStatus.IsLoading) 
                return;
            
            DataStatus.IsRefresingSilently = true;
            var requestToken = _requestManager.StartRequest();
            var key = new RequestSettings()
            {
                CancellationToken = requestToken.CancellationToken,
                CacheMode = CacheFetchingMode.Cache
            };

            T cachedData;
            try
            {
                cachedData = await PerformRequest(key);
            }
            catch (Exception)
            {
                return;
            }

            if (!requestToken.IsRequestActual)
                return;

            DataStatus.IsRefresingSilently = false;

            // An empty cache (default T), or the same value already displayed, leaves DataStatus
            // untouched; Equals uses T's own equality.
            if (Equals(cachedData, default(T)))
                return;

            if (Equals(_displayedCachedData, cachedData))
                return;

            _displayedCachedData = cachedData;
            ApplyResults(key, requestToken, cachedData, null);
        }

        /// <summary>
        /// Invalidating through the manager makes every outstanding token stale, so late results of
        /// earlier requests are ignored. Exceptions during clearing are swallowed.
        /// </summary>
        public virtual void Reset()
        {
			try
			{
				DataStatus.Clear();
				_requestManager.InvalidateCurrentRequest();
				_lastSuccessfulRequest = null;

				_displayedCachedData = default;
			}
			catch (Exception) { }
        }

        public virtual Task<T> PerformRequest(RequestSettings request)
        {
            //Result is null by default
            return Task.FromResult(default(T));
        }

        protected virtual async Task RefreshData()
        {
            DataStatus.IsRefreshing = true;
            await LoadData(TimeSpan.Zero, true);
        }

        private bool CanRefresh() => !DataStatus.IsInitiallyLoading;

        #endregion
    }
}
