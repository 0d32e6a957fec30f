// Stand-in for the unserved package Akavache: the blob cache the data layer calls,
// keeping its entries in memory for the run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    /// <summary>
    /// The real IBlobCache also has members such as InvalidateAll, Flush, Vacuum and Shutdown; this
    /// stub declares only these five.
    /// </summary>
    public interface IBlobCache
    {
        IObservable<IEnumerable<string>> GetAllKeys();
        IObservable<Unit> Invalidate(string key);
        IObservable<byte[]> Get(string key);
        IObservable<DateTimeOffset?> GetCreatedAt(string key);
        IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null);
    }

    public static class BlobCache
    {
        private static IBlobCache _localMachine;

        public static string ApplicationName { get; set; } = "Akavache";

        public static IBlobCache LocalMachine
        {
            get => _localMachine ?? (_localMachine = new Sqlite3.SQLitePersistentBlobCache(ApplicationName));
            set => _localMachine = value;
        }
    }

    /// <summary>
    /// Entries stay until invalidated or until their absolute expiration passes.
    /// </summary>
    public class InMemoryBlobCache : IBlobCache
    {
        private readonly Dictionary<string, (byte[] Data, DateTimeOffset CreatedAt, DateTimeOffset? ExpiresAt)> _entries =
            new Dictionary<string, (byte[], DateTimeOffset, DateTimeOffset?)>();

        public IObservable<IEnumerable<string>> GetAllKeys()
        {
            lock (_entries)
            {
                RemoveExpired();
                return Observable.Return(_entries.Keys.ToArray().AsEnumerable());
            }
        }

        public IObservable<Unit> Invalidate(string key)
        {
            lock (_entries)
            {
                _entries.Remove(key);
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<byte[]> Get(string key)
        {
            lock (_entries)
            {
                RemoveExpired();
                return _entries.TryGetValue(key, out var entry)
                    ? Observable.Return(entry.Data)
                    : Observable.Throw<byte[]>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."));
            }
        }

        public IObservable<DateTimeOffset?> GetCreatedAt(string key)
        {
            lock (_entries)
            {
                RemoveExpired();
                return Observable.Return(_entries.TryGetValue(key, out var entry) ? entry.CreatedAt : (DateTimeOffset?)null);
            }
        }

        public IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null)
        {
            lock (_entries)
            {
                _entries[key] = (data, DateTimeOffset.Now, absoluteExpiration);
            }
            return Observable.Return(Unit.Default);
        }

        private void RemoveExpired()
        {
            var now = DateTimeOffset.Now;
            foreach (var key in _entries.Where(e => e.Value.ExpiresAt <= now).Select(e => e.Key).ToList())
            {
                _entries.Remove(key);
            }
        }
    }

    public static class BlobCacheExtensions
    {
        private static readonly HttpClient HttpClient = new HttpClient();

        public static IObservable<Unit> Invalidate(this IBlobCache cache, IEnumerable<string> keys)
        {
            foreach (var key in keys)
            {
                cache.Invalidate(key);
            }
            return Observable.Return(Unit.Default);
        }

        public static IObservable<T> GetObject<T>(this IBlobCache cache, string key)
        {
            return cache.Get(key).Select(bytes => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes)));
        }

        public static IObservable<Unit> InsertObject<T>(this IBlobCache cache, string key, T value, DateTimeOffset? absoluteExpiration = null)
        {
            return cache.Insert(key, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)), absoluteExpiration);
        }

        /// <summary>
        /// Serves the cached bytes of the URL, downloading them when absent, expired or forced.
        /// </summary>
        public static IObservable<byte[]> DownloadUrl(this IBlobCache cache, string url, TimeSpan expiration,
            Dictionary<string, string> headers = null, bool fetchAlways = false)
        {
            return Observable.FromAsync(async () =>
            {
                if (!fetchAlways && (await cache.GetCreatedAt(url)).HasValue)
                    return await cache.Get(url);

                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    foreach (var header in headers ?? new Dictionary<string, string>())
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);

                    using (var response = await HttpClient.SendAsync(request))
                    {
                        response.EnsureSuccessStatusCode();
                        var data = await response.Content.ReadAsByteArrayAsync();
                        await cache.Insert(url, data, DateTimeOffset.Now + expiration);
                        return data;
                    }
                }
            });
        }
    }
}

namespace Akavache.Sqlite3
{
    /// <summary>
    /// Stands in for the SQLite-backed store; it keeps its entries in memory for the run.
    /// </summary>
    public class SQLitePersistentBlobCache : InMemoryBlobCache
    {
        /// <summary>
        /// The database name is ignored: nothing is written to a file, unlike the real SQLite
        /// store, which keeps its entries in the named database across runs.
        /// </summary>
        public SQLitePersistentBlobCache(string databaseName)
        {
        }
    }
}
