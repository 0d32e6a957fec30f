/*
 * Options passed with a data request: cancellation, cache mode, forced refresh and, for
 * collections, the requested range.
 */
using System.Threading;
using BaseTools.Core.Services.Data;
using Elvinia.Tickets.Data.Services;

namespace Elvinia.Tickets.Data.Models
{
    public class RequestSettings
    {
        public CancellationToken? CancellationToken { get; set; }
        public CacheFetchingMode CacheMode { get; set; }
        public bool IsRefreshForced { get; set; }
        /// <summary>
        /// Defaults to DataCacheServiceExtensions.CacheDefaultDuration. It is internal, so only
        /// this assembly can change it.
        /// </summary>
        internal System.TimeSpan CacheDuration { get; set; } = DataCacheServiceExtensions.CacheDefaultDuration;
    }

    public class CollectionRequestSettings : RequestSettings
    {
        /// <summary>
        /// Starts as a new DataRange, so callers get a non-null range by default.
        /// </summary>
        public DataRange Range { get; set; } = new DataRange();
        internal bool IsRangeIncludedInCacheKey { get; set; }
    }

}
