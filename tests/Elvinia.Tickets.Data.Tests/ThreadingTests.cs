/*
 * Checks the async primitives: AsyncSemaphore hands its slot to waiters in the order they asked,
 * and AsyncLock admits one holder at a time, the next getting in when the first handle is
 * disposed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BaseTools.Core.Threading;
using Xunit;

namespace Elvinia.Tickets.Data.Tests
{
    public class ThreadingTests
    {
        [Fact]
        public async Task AsyncSemaphore_ReleasesWaitersInArrivalOrder()
        {
            var semaphore = new AsyncSemaphore(1);
            // The only slot is taken first, so the three waits below queue.
            await semaphore.WaitAsync();

            var order = new List<int>();
            var waiters = new List<Task>();
            for (int i = 0; i < 3; i++)
            {
                var index = i;
                // The list is locked because each continuation can run on a pool thread.
                waiters.Add(semaphore.WaitAsync().ContinueWith(_ => { lock (order) order.Add(index); }));
            }
            Assert.All(waiters, w => Assert.False(w.IsCompleted));

            for (int i = 0; i < 3; i++)
            {
                semaphore.Release();
                // Each release is awaited before the next one, so a waiter finishing out of turn
                // would show in the order.
                await waiters[i];
            }

            Assert.Equal(new[] { 0, 1, 2 }, order);
        }

        [Fact]
        public async Task AsyncLock_AdmitsOneHolderAtATime()
        {
            var asyncLock = new AsyncLock();
            var first = await asyncLock.LockAsync();
            var second = asyncLock.LockAsync();
            Assert.False(second.IsCompleted);

            first.Dispose();
            using (await second)
            {
                Assert.True(second.IsCompleted);
            }
        }
    }
}
