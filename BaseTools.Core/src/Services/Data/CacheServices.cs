/*
 * Groups an in-memory and a persistent cache service given to the constructor. Either may be null,
 * and it is only reading the property for that cache that throws NotSupportedException, with a
 * message naming the cache by its key constant.
 */
using System;

namespace BaseTools.Core.Services.Data
{
    public class CacheServices
    {
        /// <summary>
        /// These key constants are used only to name the cache in the exception message.
        /// </summary>
        public const string InMemoryCacheKey = "InMemoryCache";
        public const string PersistentCacheKey = "PersistentCache";

        private readonly IDataCacheService _inMemory;
        private readonly IDataCacheService _persistent;

        public CacheServices(IDataCacheService inMemoryCache, IDataCacheService persistentCache)
        {
            _inMemory = inMemoryCache;
            _persistent = persistentCache;
        }

        public IDataCacheService InMemoryCache
        {
            get
            {
                if (_inMemory == null)
                {
                    ThrowUnregisteredException(InMemoryCacheKey);
                }
                return _inMemory;
            }
        }

        public IDataCacheService PersistentCache
        {
            get
            {
                if (_persistent == null)
                {
                    ThrowUnregisteredException(PersistentCacheKey);
                }
                return _persistent;
            }
        }

        /// <summary>
        /// Declared void yet always throws, so the property getters that call it never reach their
        /// return when the field is null.
        /// </summary>
        private static void ThrowUnregisteredException(string key)
        {
            throw new NotSupportedException($"The cache \"{key}\" is not supported. Please register appropriate implementation");
        }
    }
}
