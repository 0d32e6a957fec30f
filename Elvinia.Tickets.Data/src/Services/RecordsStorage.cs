/*
 * Keeps expiry records for the persistent cache in a dictionary keyed by CacheKey and mirrors them
 * to one blob-cache object. Initialize loads the saved list and merges it in. Update and Delete
 * change the dictionary and then write the whole list back. A lock guards the dictionary, and Save
 * copies the values under that lock before writing outside it. Only DeleteAsync returns its save
 * task; the other Update and Delete overloads start the save and return before it finishes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;

namespace Elvinia.Tickets.Data.Services
{
    /// <summary>
    /// Keeps the persistent cache's expiry records, saved in the same blob cache under a key
    /// outside the cache's own prefix.
    /// </summary>
    public class RecordsStorage
    {
        private const string RecordsKey = "CacheRecords";

        private readonly IBlobCache _storage;
        private readonly Dictionary<string, PersistentCacheRecord> _records = new Dictionary<string, PersistentCacheRecord>();

        public RecordsStorage(IBlobCache storage)
        {
            _storage = storage;
        }

        public async Task Initialize()
        {
            List<PersistentCacheRecord> saved;
            try
            {
                // Akavache throws KeyNotFoundException when the key has never been written, as on
                // the first run, so nothing loaded means an empty list.
                saved = await _storage.GetObject<List<PersistentCacheRecord>>(RecordsKey);
            }
            catch (KeyNotFoundException)
            {
                saved = new List<PersistentCacheRecord>();
            }

            lock (_records)
            {
                foreach (var record in saved)
                {
                    // Saved records are merged into whatever is already in the dictionary; with
                    // duplicate keys, the later record wins.
                    _records[record.CacheKey] = record;
                }
            }
        }

        public IEnumerable<PersistentCacheRecord> GetAll()
        {
            lock (_records)
            {
                // Returns a copy so callers can enumerate it outside the lock.
                return _records.Values.ToArray();
            }
        }

        public PersistentCacheRecord Get(string internalKey)
        {
            lock (_records)
            {
                // Unknown keys give null.
                return _records.TryGetValue(internalKey, out var record) ? record : null;
            }
        }

        public Task DeleteAsync(PersistentCacheRecord[] records)
        {
            lock (_records)
            {
                foreach (var record in records)
                {
                    // Removing a key that is not there changes nothing.
                    _records.Remove(record.CacheKey);
                }
            }
            return Save();
        }

        public void Delete(PersistentCacheRecord record)
        {
            Delete(new[] { record });
        }

        public void Delete(IEnumerable<PersistentCacheRecord> records)
        {
            // The save is started but not awaited; use DeleteAsync to wait for it.
            DeleteAsync(records.ToArray());
        }

        public void Update(PersistentCacheRecord record)
        {
            Update(new[] { record });
        }

        public void Update(IEnumerable<PersistentCacheRecord> records)
        {
            lock (_records)
            {
                foreach (var record in records)
                {
                    // Adding a record with an existing key replaces the old record.
                    _records[record.CacheKey] = record;
                }
            }
            // Not awaited; the method returns before the write finishes.
            Save();
        }

        private async Task Save()
        {
            List<PersistentCacheRecord> snapshot;
            lock (_records)
            {
                // The copy is taken under the lock, because C# does not allow await inside a lock
                // block and the write below must not see the dictionary change mid-enumeration.
                snapshot = _records.Values.ToList();
            }
            await _storage.InsertObject(RecordsKey, snapshot);
        }
    }
}
