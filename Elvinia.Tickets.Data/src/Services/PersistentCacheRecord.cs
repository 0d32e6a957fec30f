/*
 * Holds a persistent cache entry's key and expiry and, once set in this run, its data in memory;
 * JsonIgnore keeps the memory-only members out of JSON.
 */
using System;
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Services
{
    /// <summary>
    /// The expiry of one persistent cache entry, with its data once read in this run.
    /// </summary>
    public class PersistentCacheRecord
    {
        private object _inMemoryStoredData;

        public string CacheKey { get; set; }

        /// <summary>
        /// Strips PersistentDataCache.KeyPrefix when the key starts with it; a null CacheKey gives
        /// null.
        /// </summary>
        [JsonIgnore]
        public string PublicCacheKey => CacheKey?.StartsWith(PersistentDataCache.KeyPrefix) == true
            ? CacheKey.Substring(PersistentDataCache.KeyPrefix.Length)
            : CacheKey;

        public DateTime ExpirationDate { get; set; }

        [JsonIgnore]
        public bool IsLoadedToMemory { get; private set; }

        [JsonIgnore]
        public object InMemoryStoredData
        {
            get => _inMemoryStoredData;
            // Any assignment, null included, marks the record as loaded.
            set
            {
                _inMemoryStoredData = value;
                IsLoadedToMemory = true;
            }
        }
    }
}
