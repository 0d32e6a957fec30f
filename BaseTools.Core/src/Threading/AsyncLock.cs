/*
 * Async mutual exclusion built on a one-slot AsyncSemaphore; LockAsync yields a releaser whose
 * Dispose frees the slot, suited to a using block.
 */
using System.Threading;
using System.Threading.Tasks;

namespace BaseTools.Core.Threading
{
	public class AsyncLock
	{
		private readonly AsyncSemaphore _semaphore;

		public AsyncLock()
		{
			_semaphore = new AsyncSemaphore(1);
		}

		public Task<AsyncLockReleaser> LockAsync()
		{
			var wait = _semaphore.WaitAsync();
			// The continuation gets the lock as state and runs synchronously once the wait
			// completes, turning it into a releaser for the same semaphore.
			return wait.ContinueWith((_, state) => new AsyncLockReleaser(((AsyncLock)state)._semaphore), this, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
		}
	}
}
