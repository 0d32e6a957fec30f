using System.Threading.Tasks;
using System;

namespace BaseTools.Core.Services.Data
{
    public static class DataCacheServiceExtensions
    {
        /// <summary>
        /// Mutable default of 20 minutes; SimpleCacheService.Update also reads it when giving new
        /// keys an expiry.
        /// </summary>
        public static TimeSpan CacheDefaultDuration { get; set; } = TimeSpan.FromMinutes(20);

        /// <summary>
        /// Writes data into cache with default caching duration
        /// </summary>
        public static Task Write<T>(this IDataCacheService service, string cacheKey, T data)
        {
            return service.Write(cacheKey, data, CacheDefaultDuration);
        }
    }
}
