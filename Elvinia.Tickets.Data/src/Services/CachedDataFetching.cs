using System;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Data.Services
{
	public class CachedDataFetching : IFetchingSource
	{
		public bool ShouldReturnExpiredValue { get; set; }
		
		public async Task<DataResult<T>> LoadData<T>(string cacheKey, RequestSettings settings, Func<Task<T>> serverRequest, CachedApiService apiService)
		{
			// requests, in which offset is greater than zero and range is not included in cache key, may conflict with
			// content of the cache, therefore we need to prevent cached content return
			if (CacheApiUtility.RangeParameterCanCauseConflicts(settings))
			{
				return new DataResult<T>()
				{
					IsSuccess = false
				};
			}
			
			var cache = await apiService.Cache.Read<T>(cacheKey);

			if (cache.IsExist == false)
			{
				return new DataResult<T>()
				{
					IsSuccess = false
				};
			}

			// Expired data is reported as a miss unless the mode allows stale values.
			if (cache.IsExpired && ShouldReturnExpiredValue == false)
			{
				return new DataResult<T>()
				{
					IsSuccess = false
				};
			}

			return new DataResult<T>()
			{
				IsSuccess = true,
				Data = cache.Data
			};
		}
	}
}
