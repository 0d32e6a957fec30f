using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BaseTools.Core.Services.Data
{
    /// <summary>
    /// Key/value cache with expiry; reads of expired data still return it, flagged IsExpired.
    /// </summary>
    public interface IDataCacheService
    {
        Task<CacheData<T>> Read<T>(string cacheKey);

        Task Write<T>(string cacheKey, T data, TimeSpan cacheDuration);

        Task Update<T>(string cacheKey, T data);

        Task Delete(string cacheKey);

        Task ExpireKey(string cacheKey);

        Task<IEnumerable<string>> GetKeys(string cacheKeyPattern);

        Task DeleteKeys(string cacheKeyPattern);

        Task ExpireAllKeys(string cacheKeyPattern);
    }
}
