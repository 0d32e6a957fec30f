/*
 * Shares one running call per key: later callers with that key await the same task instead of
 * starting another.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elvinia.Tickets.Data.Services
{
	public class RequestsQueue
	{
		private static readonly TimeSpan DefaultStoringPeriod = TimeSpan.FromSeconds(20);
		
		public static RequestsQueue Instance { get; } = new RequestsQueue();

		private readonly Dictionary<string, Task<object>> _activeRequests = new Dictionary<string, Task<object>>();
		private readonly object _locker = new object();

		public Task<T> Execute<T>(string key, Func<Task<T>> realFunction)
		{
			return Execute(key, realFunction, DefaultStoringPeriod);
		}
		
		public async Task<T> Execute<T>(string key, Func<Task<T>> realFunction, TimeSpan storingPeriod)
		{
			Task<object> request = null;
			
			lock (_locker)
			{
				if (!_activeRequests.TryGetValue(key, out request))
				{
					// Results are boxed so that one dictionary holds tasks of any type, and each
					// caller casts the result back to its own T.
					request = Task.Run<object>(async () => (object) await realFunction());

					_activeRequests[key] = request;

					// The entry is dropped when the request ends or when the storing period
					// passes, whichever comes first.
					Task.WhenAny(request, Task.Delay(storingPeriod)).ContinueWith(t => RemoveTaskFromQueue(key, request));
				}
			}

			return (T) await request;
		}

		private void RemoveTaskFromQueue(string key, Task<object> request)
		{
			lock (_locker)
			{
				_activeRequests.TryGetValue(key, out var r);

				// Removes the entry only if it is still this request, so a newer task under the
				// key survives.
				if (r == request)
					_activeRequests.Remove(key);
			}

		}
	}
}
