/*
 * Carries the cache key whose stored value was just written, for change subscribers.
 */
using BaseTools.Core.Services.Data;
using Elvinia.Tickets.Data.Models;
using Refit;

namespace Elvinia.Tickets.Data.Services
{
	public class CacheUpdatedEventArgs
	{
		public CacheUpdatedEventArgs(string key)
		{
			ChangedKey = key;
		}
		
		public string ChangedKey { get; private set; }
	}
}
