using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Data.Services
{
	internal static class CacheApiUtility
	{
		/// <summary>
		/// A request may share a running request only when it has no cancellation token and its
		/// range cannot collide with other pages under the same key.
		/// </summary>
		internal static bool CanUseRequestQueue(RequestSettings settings)
		{
			if (settings.CancellationToken != null)
				return false;
			
			// requests, in which offset is greater than zero and range is not included in cache key, cause requests
			// conflicts, so we need to avoid use of request queue in such cases
			if (RangeParameterCanCauseConflicts(settings))
				return false;

			return true;
		}

		// requests, in which offset is greater than zero and range is not included in cache key may cause conflicts,
		// therefore we have to avoid saving/getting to/from the cache such requests or use of request queue 
		internal static bool RangeParameterCanCauseConflicts(RequestSettings settings)
		{
			// For example, offset 20 with the range left out of the key would store page two under
			// the same key as page one.
			if (settings is CollectionRequestSettings collectionSettings &&
				collectionSettings.Range.Offset > 0 &&
				collectionSettings.IsRangeIncludedInCacheKey == false)
			{
				return true;
			}

			return false;
		}
	}
}
