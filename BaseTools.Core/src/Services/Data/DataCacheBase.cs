/*
 * Abstract cache base where subclasses supply reading, writing, updating, deleting, expiring and
 * listing all keys. The base builds single-key Delete and ExpireKey by wrapping the key in a
 * one-element array, and pattern-based DeleteKeys and ExpireAllKeys by listing keys through
 * GetKeys and passing the matches to the bulk method.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BaseTools.Core.Services.Data
{
    public abstract class DataCacheBase : IDataCacheService
	{
        public abstract Task<CacheData<T>> Read<T>(string cacheKey);

		public abstract Task Write<T>(string cacheKey, T data, TimeSpan cacheDuration);
        
        protected abstract Task<IEnumerable<string>> GetAllKeys();

        public abstract Task Update<T>(string cacheKey, T data);

        public abstract Task Delete(IEnumerable<string> keys);

        public virtual Task Delete(string cacheKey)
        {
            return Delete(new[]{cacheKey});
        }

        public abstract Task Expire(IEnumerable<string> keys);

        public virtual Task ExpireKey(string cacheKey)
        {
            return Expire(new[] { cacheKey });
        }

        public virtual async Task<IEnumerable<string>> GetKeys(string cacheKeyPattern)
        {
            var allKeys = await GetAllKeys();
            return FilterKeys(allKeys, cacheKeyPattern);
        }

        /// <summary>
        /// The pattern is a regular expression anchored only at the start: "user" matches "user_1"
        /// and "users" but not "olduser", and an unescaped "." matches any character. A null or
        /// empty pattern, or exactly ".*", returns every key unfiltered.
        /// </summary>
        protected virtual IEnumerable<string> FilterKeys(IEnumerable<string> allKeys, string cacheKeyPattern)
        {
            if (!string.IsNullOrEmpty(cacheKeyPattern) && cacheKeyPattern != ".*")
            {
                cacheKeyPattern = $"^{cacheKeyPattern}";
                var keySearchRegex = new Regex(cacheKeyPattern);
                return allKeys.Where(k => keySearchRegex.IsMatch(k)).ToArray();
            }
            return allKeys;
        }
        
        /// <summary>
        /// Which keys exist comes from the subclass's GetAllKeys, so the match set depends on how
        /// that subclass tracks keys.
        /// </summary>
        public virtual async Task DeleteKeys(string cacheKeyPattern)
        {
            var keys = await GetKeys(cacheKeyPattern);
            await Delete(keys);
        }
        
        public virtual async Task ExpireAllKeys(string cacheKeyPattern)
        {
            var keys = await GetKeys(cacheKeyPattern);
            await Expire(keys);
        }
    }
}
