/*
 * Checks the data cache contract on the persistent and in-memory caches. Entries are written with
 * a lifetime and read back as a result that tells whether they exist, are still actual or have
 * expired; expired data stays readable. Keys sharing a prefix can be listed, expired or deleted
 * together. Persistent data outlives the instance that wrote it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BaseTools.Core.Services.Data;
using Elvinia.Tickets.Data.Services;
using Xunit;

namespace Elvinia.Tickets.Data.Tests
{
    public class CacheTests
    {
        [Fact]
        public async Task PersistentCache_KeepsDataAcrossInstances_AndExpiresIt()
        {
            var cache = new PersistentDataCache();
            await cache.Write("Cinemas_1", new[] { "a", "b" }, TimeSpan.FromMinutes(5));

            // A second instance reads the entry, so the data is kept outside the object that wrote
            // it.
            var fresh = await new PersistentDataCache().Read<string[]>("Cinemas_1");
            Assert.True(fresh.IsActual);
            Assert.Equal(new[] { "a", "b" }, fresh.Data);

            // ExpireKey marks the entry expired but keeps its data: IsExist and IsExpired are both
            // true and Data is unchanged.
            await cache.ExpireKey("Cinemas_1");
            var expired = await cache.Read<string[]>("Cinemas_1");
            Assert.True(expired.IsExist);
            Assert.True(expired.IsExpired);
            Assert.Equal(new[] { "a", "b" }, expired.Data);

            await cache.Delete("Cinemas_1");
            Assert.False((await cache.Read<string[]>("Cinemas_1")).IsExist);
        }

        [Fact]
        public async Task PersistentCache_UpdateOfNewKey_IsExpired()
        {
            var cache = new PersistentDataCache();
            // Update of a key never written still stores the value, but as already expired.
            await cache.Update("Fresh_Update", 5);

            var data = await cache.Read<int>("Fresh_Update");
            Assert.True(data.IsExist);
            Assert.True(data.IsExpired);
            Assert.Equal(5, data.Data);
        }

        [Fact]
        public async Task KeyPatterns_MatchFromTheStartOfTheKey()
        {
            var persistent = new PersistentDataCache();
            var inMemory = new SimpleCacheService();
            // Both caches run the same steps. When the asserts pass, each key is deleted by the
            // end, so the persistent store is left without them.
            foreach (IDataCacheService cache in new IDataCacheService[] { persistent, inMemory })
            {
                await cache.Write("user_1", 1, TimeSpan.FromMinutes(1));
                await cache.Write("user_2", 2, TimeSpan.FromMinutes(1));
                // "old_user_3" contains "user_" but doesn't start with it, so none of the prefix
                // calls below may touch it.
                await cache.Write("old_user_3", 3, TimeSpan.FromMinutes(1));

                var keys = (await cache.GetKeys("user_")).OrderBy(k => k).ToArray();
                Assert.Equal(new[] { "user_1", "user_2" }, keys);

                await cache.ExpireAllKeys("user_");
                Assert.True((await cache.Read<int>("user_1")).IsExpired);
                Assert.True((await cache.Read<int>("old_user_3")).IsActual);

                await cache.DeleteKeys("user_");
                Assert.False((await cache.Read<int>("user_2")).IsExist);
                Assert.True((await cache.Read<int>("old_user_3")).IsExist);
                await cache.Delete("old_user_3");
            }
        }

        [Fact]
        public async Task InMemoryCache_EntryExpiresAfterItsDuration()
        {
            var cache = new SimpleCacheService();
            await cache.Write("short", "v", TimeSpan.FromMilliseconds(50));
            Assert.True((await cache.Read<string>("short")).IsActual);

            // The 120 ms wait is more than twice the 50 ms lifetime, so the entry must read as
            // expired while its value stays available.
            await Task.Delay(120);
            var data = await cache.Read<string>("short");
            Assert.True(data.IsExpired);
            Assert.Equal("v", data.Data);
        }
    }
}
