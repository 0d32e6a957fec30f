/*
 * Puts a process-wide read cache in front of a secure storage. The first read of a key goes to the
 * storage and remembers the result. Later reads come from memory. Writes and deletes update the
 * cache first, then the storage.
 */
using System.Collections.Concurrent;
using Plugin.SecureStorage.Abstractions;

namespace Elvinia.Tickets.Data.SharedPreferences
{
    class InMemoryCachedSecureStorage
    {
        /// <summary>
        /// Static, so every wrapper instance shares one cache. A wrapper created fresh on each
        /// access still sees earlier values.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> InMemoryCache = 
            new ConcurrentDictionary<string, string>();
        
        private readonly ISecureStorage _secureStorage;

        public InMemoryCachedSecureStorage(ISecureStorage secureStorage)
        {
            _secureStorage = secureStorage;
        }

        public string GetValue(string key, string defaultValue = null)
        {
            // Whatever the first read yields stays cached for the key, including defaultValue
            // after a storage exception. Later calls for that key therefore ignore their own
            // defaultValue.
            return InMemoryCache.GetOrAdd(key, 
                addedKey =>
                {
                    try
                    {
                        return _secureStorage.GetValue(addedKey, defaultValue);
                    }
                    catch
                    {
                        return defaultValue;
                    }
                });
        }

        public void SetValue(string key, string value)
        {
            InMemoryCache[key] = value;
            _secureStorage.SetValue(key, value);
        }

        public void DeleteKey(string key)
        {
            InMemoryCache.TryRemove(key, out _);
            _secureStorage.DeleteKey(key);
        }
    }
}
