using System;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Data.Services
{
	public class RealDataFetching : IFetchingSource
	{
		public bool ShouldSaveToCache { get; set; }
		
		public async Task<DataResult<T>> LoadData<T>(string cacheKey, RequestSettings settings, Func<Task<T>> serverRequest, CachedApiService apiService)
		{
			var stepResult = new DataResult<T>();
			
			try
			{
				T response;
				
				// The cache write happens inside the shared request, so concurrent callers with
				// the same key cause only one write and one event.
				if (CacheApiUtility.CanUseRequestQueue(settings))
				{
					// requests queue shares a single running request between concurrent requests with the same
					// cache key
					response = await apiService.RequestsQueue.Execute(cacheKey, async () =>
					{
						var r = await serverRequest();

						if (ShouldSaveToCache)
						{
							await apiService.Cache.Write(cacheKey, r, settings.CacheDuration);
							apiService.OnCacheUpdated(cacheKey);
						}

						return r;
					});
				}
				else
				{
					response = await serverRequest();
					
					// requests, in which offset is greater than zero and range is not included in cache key, often cause
					// conflicts and unwanted changes in cache content
					if (ShouldSaveToCache && !CacheApiUtility.RangeParameterCanCauseConflicts(settings))
					{
						await apiService.Cache.Write(cacheKey, response, settings.CacheDuration);
						apiService.OnCacheUpdated(cacheKey);
					}
				}

				stepResult.Data = response;
				stepResult.IsSuccess = true;
			}
			catch (Exception e)
			{
				// Failures are returned rather than thrown so the next source in the mode can
				// still be tried.
				stepResult.Exception = e;
				stepResult.IsSuccess = false;
			}

			return stepResult;
		}
	}
}
