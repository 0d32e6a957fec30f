/*
 * In-memory cache holding values and per-key expiration data in two dictionaries, both changed
 * only under one lock. Write stamps an expiry of now plus the duration; Update replaces the value
 * but keeps an existing expiry; Expire moves the expiry into the past while the value stays
 * readable; Delete removes both entries. Read reports whether a key exists and whether its expiry
 * has passed, leaving it to the caller to decide whether stale data is still usable. All methods
 * finish synchronously and return completed tasks.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace BaseTools.Core.Services.Data
{
	public class SimpleCacheService : DataCacheBase
	{
		private class DataObj
        {
			public object Data { get; set; }

			public DateTime ExpirationDate { get; set; }
		}

        public class DataStatistics
        {
            public DateTime ExpirationDate { get; set; }
        }

        /// <summary>
        /// A shared instance; the class still has its implicit public constructor, so separate
        /// caches can also be created.
        /// </summary>
        public static readonly SimpleCacheService Instance = new SimpleCacheService();

	    private readonly Dictionary<string, object> _data = new Dictionary<string, object>();
		private readonly Dictionary<string, DataStatistics> _dataStatistics = new Dictionary<string, DataStatistics>();

        private readonly object _locker = new object();

        public override Task<CacheData<T>> Read<T>(string cacheKey)
        {
            var result = new CacheData<T>();

            lock (_locker)
            {
                if(_data.TryGetValue(cacheKey, out var value))
                {
                    // The stored object is cast directly, so reading a key with a type other than
                    // the one written throws InvalidCastException.
                    result.Data = (T) value;
                    result.IsExist = true;

                    _dataStatistics.TryGetValue(cacheKey, out var statistics);
                    if (statistics != null)
                    {
                        // Expiry is inclusive: with a 20-minute duration, a read exactly 20
                        // minutes after the write already counts as expired.
                        result.IsExpired = DateTime.UtcNow >= statistics.ExpirationDate;
                    }
                    else
                    {
                        // A value with no expiration record is reported as expired.
                        result.IsExpired = true;
                    }
                }
            }

            return Task.FromResult(result);
        }

        public override Task Write<T>(string cacheKey, T data, TimeSpan cacheDuration)
        {
            lock (_locker)
            {
                _data[cacheKey] = data;

                _dataStatistics[cacheKey] = new DataStatistics
                {
                    ExpirationDate = DateTime.UtcNow + cacheDuration,
                };
            }

            // A completed Task<bool> serves as the non-generic Task the override must return.
            return Task.FromResult(false);
        }

        public override Task Delete(IEnumerable<string> keys)
        {
            lock (_locker)
            {
                foreach (var cacheKey in keys)
                {
                    _data.Remove(cacheKey);
                    _dataStatistics.Remove(cacheKey);
                }
            }

            return Task.FromResult(false);
        }

        public override Task Update<T>(string cacheKey, T data)
        {
            lock (_locker)
            {
                _data[cacheKey] = data;

                // An existing expiry is kept, so updating an expired entry leaves it expired; a
                // new key gets CacheDefaultDuration, which is 20 minutes unless changed.
                if (!_dataStatistics.ContainsKey(cacheKey))
                {
                    _dataStatistics[cacheKey] = new DataStatistics
                    {
                        ExpirationDate = DateTime.UtcNow + DataCacheServiceExtensions.CacheDefaultDuration,
                    };
                }
            }
            return Task.FromResult(false);
        }

        public override Task Expire(IEnumerable<string> keys)
        {
            lock (_locker)
            {
                foreach (var key in keys)
                {
                    MarkSingleKeyAsExpired(key);
                }
            }

            return Task.FromResult(false);
        }

        protected override Task<IEnumerable<string>> GetAllKeys()
        {
            // Keys come from the expiration dictionary, copied to an array so the caller can
            // enumerate them while the cache changes; every write and update adds a record there.
            return Task.FromResult<IEnumerable<string>>(_dataStatistics.Keys.ToArray());
        }

        private void MarkSingleKeyAsExpired(string cacheKey)
        {
            _dataStatistics.TryGetValue(cacheKey, out var statistics);
            if (statistics != null)
            {
                // default(DateTime) is DateTime.MinValue, so any current UTC time is at or past it
                // and Read reports the entry as expired; keys not in the cache are ignored.
                statistics.ExpirationDate = default(DateTime);
            }
        }
    }
}
