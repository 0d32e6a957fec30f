/*
 * Keeps a key-value cache in Akavache's LocalMachine blob cache and pairs each stored object with
 * a record that holds its expiration date and an in-memory copy of its value. Object keys get a
 * fixed prefix so that cache entries can be told apart from other blobs in the same store. The
 * constructor starts a one-time reconciliation of records and stored objects. Every public
 * operation awaits that reconciliation, prefixes the caller's key, then updates the record before
 * touching the blob store. Expired entries stay readable, and Read reports expiry through a flag
 * instead of dropping the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Akavache;
using BaseTools.Core.Services.Data;

namespace Elvinia.Tickets.Data.Services
{
	public class PersistentDataCache : IDataCacheService
	{
		/// <summary>
		/// Any record given this date reads as expired, because it is earlier than any current
		/// UtcNow.
		/// </summary>
		private static readonly DateTime DateToMarkObjectExpired = new DateTime(1900, 1, 1);
		private Task _initializationTask;
		private readonly IBlobCache _storage;
		internal const string KeyPrefix = "DataCache_";
		private readonly RecordsStorage _recordsStorage;

		public PersistentDataCache()
		{
			_storage = BlobCache.LocalMachine;
			_recordsStorage = new RecordsStorage(_storage);
			Initialize();
		}

		private Task WhenInitialized()
		{
			return _initializationTask;
		}

		public Task Initialize()
		{
			// Starts initialization once; later calls return the same task, which WhenInitialized
			// also hands out.
			return _initializationTask ?? (_initializationTask = Task.Run(InitializeAsync));
		}

		private async Task InitializeAsync()
		{
			await _recordsStorage.Initialize();

			var data = _recordsStorage.GetAll();

			// Only prefixed keys are considered, so other blobs in LocalMachine are never
			// invalidated here.
			var cacheKeys = (await _storage.GetAllKeys())
				.Where(k => k.StartsWith(KeyPrefix)).ToArray();

			var recordsToRemove = data
				.Where(k => !cacheKeys.Contains(k.CacheKey)).ToArray();

			if (recordsToRemove.Length > 0)
				await _recordsStorage.DeleteAsync(recordsToRemove);

			// A prefixed object with no matching record has no expiration data, so it is
			// invalidated.
			var objectsToRemove =
				cacheKeys.Where(keys => data.All(d => d.CacheKey != keys)).ToArray();

			if (objectsToRemove.Length == 0)
				return;

			foreach (var id in objectsToRemove)
			{
				await _storage.Invalidate(id);
			}
		}

		private static string CreateInternalCacheKey(string cacheKey)
		{
			return KeyPrefix + cacheKey;
		}

		public async Task<CacheData<T>> Read<T>(string cacheKey)
		{
			await WhenInitialized();

			cacheKey = CreateInternalCacheKey(cacheKey);

			var data = new CacheData<T>();

			var cacheRecord = _recordsStorage.Get(cacheKey);

			if (cacheRecord != null)
			{
				//Load in memory if it is not loaded
				if (!cacheRecord.IsLoadedToMemory)
					try
					{
						// If the stored object cannot be read as T, the catch deletes the record
						// and returns an empty result whose IsExist stays false.
						cacheRecord.InMemoryStoredData = await _storage.GetObject<T>(cacheKey);
					}
					catch (Exception)
					{
						//invalid record delete it
						_recordsStorage.Delete(cacheRecord);
						return data;
					}

				// If the record already holds an in-memory value of another type, this cast throws
				// InvalidCastException.
				data.Data = (T)cacheRecord.InMemoryStoredData;
				data.IsExist = true;
				// For example, data written at 12:00 UTC with a 10-minute duration and read at
				// 12:11 is still returned, with IsExpired set to true.
				data.IsExpired = cacheRecord.ExpirationDate < DateTime.UtcNow;
			}

			return data;
		}

		public async Task Write<T>(string cacheKey, T data, TimeSpan cacheDuration)
		{
			await WhenInitialized();

			cacheKey = CreateInternalCacheKey(cacheKey);

			var cacheRecord = _recordsStorage.Get(cacheKey);
			if (cacheRecord == null)
				cacheRecord = new PersistentCacheRecord { CacheKey = cacheKey };

			// Every Write resets the expiration, including for existing records.
			cacheRecord.ExpirationDate = DateTime.UtcNow + cacheDuration;
			cacheRecord.InMemoryStoredData = data;
			_recordsStorage.Update(cacheRecord);

			await _storage.InsertObject(cacheKey, data);
		}

		public async Task Delete(string cacheKey)
		{
			await WhenInitialized();

			cacheKey = CreateInternalCacheKey(cacheKey);

			var cacheRecord = _recordsStorage.Get(cacheKey);
			if (cacheRecord == null)
				return;
			_recordsStorage.Delete(cacheRecord);

			await _storage.Invalidate(cacheKey);
		}

		public async Task Update<T>(string cacheKey, T data)
		{
			await WhenInitialized();

			cacheKey = CreateInternalCacheKey(cacheKey);

			var cacheRecord = _recordsStorage.Get(cacheKey);

			if (cacheRecord == null)
			{
				// Update keeps an existing record's expiration, but a new record gets a past date,
				// so it reads as expired until a Write.
				cacheRecord = new PersistentCacheRecord
				{
					CacheKey = cacheKey,
					ExpirationDate = new DateTime(1990, 1, 1) //This means invalid date
				};
			}

			cacheRecord.InMemoryStoredData = data;
			_recordsStorage.Update(cacheRecord);

			await _storage.InsertObject(cacheKey, data);
		}

		public async Task ExpireKey(string cacheKey)
		{
			await WhenInitialized();

			cacheKey = CreateInternalCacheKey(cacheKey);

			// Only the expiration changes, so the data stays readable. An unknown key does
			// nothing.
			var cacheRecord = _recordsStorage.Get(cacheKey);

			if (cacheRecord != null)
			{
				cacheRecord.ExpirationDate = DateToMarkObjectExpired;
				_recordsStorage.Update(cacheRecord);
			}
		}

		public async Task DeleteKeys(string cacheKeyPattern)
		{
			await WhenInitialized();

			var records = GetAllRecords(cacheKeyPattern);

			_recordsStorage.Delete(records);
			foreach (var r in records)
				await _storage.Invalidate(r.CacheKey);
		}

		public async Task ExpireAllKeys(string cacheKeyPattern)
		{
			await WhenInitialized();

			var records = GetAllRecords(cacheKeyPattern);

			foreach (var r in records)
				r.ExpirationDate = DateToMarkObjectExpired;

			_recordsStorage.Update(records);
		}

		private IEnumerable<PersistentCacheRecord> GetAllRecords(string pattern)
		{
			var allRecords = _recordsStorage.GetAll();

			var records = (IEnumerable<PersistentCacheRecord>)null;
			// A null, empty or ".*" pattern selects every record. Otherwise the pattern is
			// anchored only at the start, so "user" matches "user42" and "users" but not
			// "olduser".
			if (!string.IsNullOrEmpty(pattern) && pattern != ".*")
			{
				pattern = "^" + pattern;
				var regex = new Regex(pattern);
				var l = new List<PersistentCacheRecord>();
				records = l;

				l.AddRange(allRecords.Where(item => regex.IsMatch(item.PublicCacheKey)));
			}
			else
				records = allRecords;

			return records;
		}

		public async Task<IEnumerable<string>> GetKeys(string cacheKeyPattern = null)
		{
			await WhenInitialized();

			// ToArray builds the full key list before returning, so later changes to the records
			// do not alter the result.
			return GetAllRecords(cacheKeyPattern).Select(r => r.PublicCacheKey).ToArray();
		}
	}
}
