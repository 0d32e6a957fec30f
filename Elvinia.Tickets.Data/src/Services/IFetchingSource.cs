/*
 * Declares one generic loader that takes a cache key, RequestSettings, a server-request delegate
 * and a CachedApiService, and wraps the outcome in DataResult<T>.
 */
using Elvinia.Tickets.Data.Models;
using System;
using System.Threading.Tasks;

namespace Elvinia.Tickets.Data.Services
{
    public interface IFetchingSource
    {
        Task<DataResult<T>> LoadData<T>(string cacheKey, RequestSettings settings, Func<Task<T>> serverRequest,
            CachedApiService apiService);
    }
}
