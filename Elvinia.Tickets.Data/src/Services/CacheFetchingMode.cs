/*
 * Defines named fetching strategies. Each strategy is an ordered list of sources, and the request
 * executor tries them in turn until one reports success. Cache sources differ in whether an
 * expired entry still counts. Server sources differ in whether the fresh response is written back
 * to the cache.
 */
using System.Collections.Generic;

namespace Elvinia.Tickets.Data.Services
{
	public class CacheFetchingMode
	{
		public static CacheFetchingMode ActualCache { get; private set; }
		public static CacheFetchingMode Cache { get; private set; }
		public static CacheFetchingMode RealData { get; private set; }
		public static CacheFetchingMode RealDataWithoutSavingToCache { get; private set; }
		public static CacheFetchingMode ActualCacheThenRealData { get; private set; }
		public static CacheFetchingMode ActualCacheThenRealDataThenExpiredCache { get; private set; }
		public static CacheFetchingMode RealDataThenCache { get; private set; }
		public static CacheFetchingMode FullCacheThenRealData { get; private set; }

		/// <summary>
		/// Each preset is built once here and shared by all callers, so changing a preset's Sources
		/// list changes its behaviour for every user of that preset.
		/// </summary>
		static CacheFetchingMode()
		{
			ActualCache = new CacheFetchingMode()
			{
				Sources = 
				{
					new CachedDataFetching { ShouldReturnExpiredValue = false }
				}
				
			};
			
			Cache = new CacheFetchingMode()
			{
				Sources =
				{
					new CachedDataFetching { ShouldReturnExpiredValue = true }
				}
			};

			RealData = new CacheFetchingMode()
			{
				Sources =
				{
					new RealDataFetching { ShouldSaveToCache = true }
				}
			};
			
			RealDataWithoutSavingToCache = new CacheFetchingMode()
			{
				Sources =
				{
					new RealDataFetching { ShouldSaveToCache = false }
				}
			};

			ActualCacheThenRealData = new CacheFetchingMode()
			{
				Sources =
				{
					new CachedDataFetching { ShouldReturnExpiredValue = false },
					new RealDataFetching { ShouldSaveToCache = true }
				}
			};

			FullCacheThenRealData = new CacheFetchingMode()
			{
				Sources =
				{
					new CachedDataFetching { ShouldReturnExpiredValue = true },
					new RealDataFetching { ShouldSaveToCache = true }
				}
			};
			
			// The expired entry is read only after the server call fails, so a failing server
			// yields stale data instead of an exception.
			ActualCacheThenRealDataThenExpiredCache = new CacheFetchingMode()
			{
				Sources =
				{
					new CachedDataFetching { ShouldReturnExpiredValue = false },
					new RealDataFetching { ShouldSaveToCache = true },
					new CachedDataFetching { ShouldReturnExpiredValue = true }
				}
			};

			// The server is asked first, and any cached value, expired or not, then stands in for
			// a failed request.
			RealDataThenCache = new CacheFetchingMode()
			{
				Sources =
				{
					new RealDataFetching { ShouldSaveToCache = true },
					new CachedDataFetching { ShouldReturnExpiredValue = true }
				}
			};
		}

		/// <summary>
		/// The order of sources matters, because the executor stops at the first successful step.
		/// </summary>
		public List<IFetchingSource> Sources { get; set; } = new List<IFetchingSource>();
	}
}
