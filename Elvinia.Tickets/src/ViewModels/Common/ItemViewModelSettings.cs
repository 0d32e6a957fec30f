/*
 * Observable options read by ItemViewModel. Only UseCancellationTokens is watched live; the others
 * are read at the moment a load runs or an error arrives.
 */
using BaseTools.Core.Common;
using System;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class ItemViewModelSettings : ObservableObject
    {
        #region Fields

        private bool _useCancellationTokens;
        private bool _useCache;

        #endregion

        #region Properties

        public bool CanShowRefresingErrorInSnackbar { get; set; }

        public bool UseCache
        {
            get => _useCache;
            set
            {
                // Turning caching on zeroes MinRefreshInterval, so navigation may reload each
                // time; turning it off does not restore the previous interval.
                if (SetProperty(ref _useCache, value) && _useCache == true)
                { 
                    AutoLoading.MinRefreshInterval = TimeSpan.Zero;
                }
            }
        }

        public bool UseCancellationTokens
        {
            get => _useCancellationTokens;
            set => SetProperty(ref _useCancellationTokens, value);
        }

        public AutoLoadingSettings AutoLoading { get; private set; } = new AutoLoadingSettings();

        public CacheSettigns CacheSettings { get; set; } = new CacheSettigns();

        #endregion
    }
}
