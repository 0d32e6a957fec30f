/*
 * Wraps another IDataStorage with a dictionary kept in memory. Reads check the dictionary first
 * and go to the wrapped storage only on a miss, then keep what came back. Writes go to the
 * dictionary before the wrapped storage is awaited. One lock guards the dictionary, and it is
 * never held across an await.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

namespace BaseTools.Core.Services.Data
{
    /// <summary>
    /// DataStorage that always returns data from memory cache if it exists
    /// </summary>
    public class BufferedDataStorage : IDataStorage
    {
        private readonly IDataStorage _dataStorage;
        private readonly object _syncObject = new object();
        private readonly Dictionary<string, object> _memoryCache = new Dictionary<string, object>();

        public BufferedDataStorage(IDataStorage originalDataStorage)
        {
            _dataStorage = originalDataStorage;
        }

        public async Task<T> ReadAsync<T>(string key)
        {
            object result = default(T);
            var dataExistInMemoryCache = false;
            // The lock only covers the dictionary lookup and is released before the wrapped read
            // is awaited, since a lock block cannot contain an await.
            lock (_syncObject)
            {
                dataExistInMemoryCache = _memoryCache.TryGetValue(key, out result);
            }

            if (!dataExistInMemoryCache)
            {
                result = await _dataStorage.ReadAsync<T>(key);

                // A default result such as null or 0 is not kept, so every later read of that key
                // goes to the wrapped storage again.
                var hasValue = !Equals(result, default(T));
                if (hasValue)
                {
                    lock (_syncObject)
                    {
                        _memoryCache[key] = result;
                    }
                }
            }

            return (T)result;
        }

        public async Task WriteAsync<T>(string key, T value)
        {
            lock (_syncObject)
            {
                // Memory is set first, so reads made while the wrapped write is pending already
                // see the new value.
                _memoryCache[key] = value;
            }

            await _dataStorage.WriteAsync(key, value);
        }
    }
}
