/*
 * Runs a request through the sources of a fetching mode, passing itself so each source can use
 * Cache, RequestsQueue and OnCacheUpdated. Writes to the cache raise CacheUpdated with the changed
 * key.
 */
using System;
using System.Threading.Tasks;
using BaseTools.Core.Services.Data;
using Elvinia.Tickets.Data.Models;
using Refit;

namespace Elvinia.Tickets.Data.Services
{
	public class CachedApiService
	{
		public CachedApiService(IDataCacheService cacheService)
		{
			Cache = cacheService;
			// Every instance uses the one process-wide queue.
			RequestsQueue = RequestsQueue.Instance;
		}

		public IDataCacheService Cache { get; }
		public RequestsQueue RequestsQueue { get; }

		public async Task<T> ExecuteRequest<T>(string cacheKey, RequestSettings settings, Func<Task<T>> serverRequest)
		{
			// With no mode set, the request goes straight to the server and nothing is cached.
			var cacheMode = settings.CacheMode ?? CacheFetchingMode.RealDataWithoutSavingToCache;
			var result = new DataResult<T>() {IsSuccess = false};
			
			foreach (var source in cacheMode.Sources)
			{
				var stepResult = await source.LoadData(cacheKey, settings, serverRequest, this);

				if (stepResult.IsSuccess)
				{
					result = stepResult;
					break;
				}
				else
				{
					// A failed step still passes on its Data and any exception. If no later step
					// succeeds, the last exception is rethrown with its original stack, so
					// ActualCacheThenRealData with a stale cache and a server error throws that
					// server error.
					result.Data = stepResult.Data;

					if (stepResult.Exception != null)
						result.Exception = stepResult.Exception;
				}
			}
				
			if (result.Exception != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(result.Exception).Throw();

			return result.Data;
		}

		public event EventHandler<CacheUpdatedEventArgs> CacheUpdated;

		public async Task UpdateCachedData<T>(string cacheKey, T data)
		{
			await Cache.Update(cacheKey, data);
			OnCacheUpdated(cacheKey);
		}
		
		public async Task ExpireCacheKey(string cacheKey)
		{
			await Cache.ExpireKey(cacheKey);
		}
		
		public async Task DeleteCacheKey(string cacheKey)
		{
			await Cache.Delete(cacheKey);
		}

		/// <summary>
		/// This is internal so that sources can raise the event after they write to the cache.
		/// </summary>
		internal void OnCacheUpdated(string key)
		{
			CacheUpdated?.Invoke(this, new CacheUpdatedEventArgs(key));
		}
	}
}
