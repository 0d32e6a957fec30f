using System;

namespace Elvinia.Tickets.ViewModels.Common
{
    /// <summary>
    /// When a screen loads its data: when first shown, and again on re-appearing once
    /// MinRefreshInterval has passed since the last success.
    /// </summary>
    public class AutoLoadingSettings
    {
        public bool CanLoadInitially { get; set; } = true;

        public bool CanAutoRefresh { get; set; } = true;

        public TimeSpan MinRefreshInterval { get; set; } = TimeSpan.FromMinutes(5);
    }
}
