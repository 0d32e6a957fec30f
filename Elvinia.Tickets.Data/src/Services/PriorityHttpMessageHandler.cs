/*
 * Caps how many requests go through this handler at once with a semaphore that each instance owns.
 * The limit is per instance, not global. Background handlers allow 2 requests at a time and every
 * other priority allows 4.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Services.Primitives;

namespace Elvinia.Tickets.Data.Services
{
    /// <summary>
    /// Limits how many requests of one priority run at once; user-initiated requests get more
    /// room than background ones.
    /// </summary>
    public class PriorityHttpMessageHandler : DelegatingHandler
    {
        private readonly SemaphoreSlim _slots;

        public PriorityHttpMessageHandler(HttpMessageHandler innerHandler, RequestPriority priority) : base(innerHandler)
        {
            var maxConcurrent = priority == RequestPriority.Background ? 2 : 4;
            _slots = new SemaphoreSlim(maxConcurrent, maxConcurrent);
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // If the wait is cancelled, it throws before a slot is taken, so there is nothing to
            // release.
            await _slots.WaitAsync(cancellationToken);
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            finally
            {
                // The slot is released even when sending throws or is cancelled.
                _slots.Release();
            }
        }
    }
}
