/*
 * Async counting semaphore. WaitAsync takes a free slot at once or queues a pending task; Release
 * hands its slot to the oldest waiter, in first-in first-out order, or returns it to the count.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BaseTools.Core.Threading
{
	public class AsyncSemaphore
	{
		/// <summary>
		/// Shared completed task returned for every wait that gets a slot immediately.
		/// </summary>
		private static readonly Task Completed = Task.FromResult(true);
		private int _currentCount;
		private readonly Queue<TaskCompletionSource<bool>> _waiters = new Queue<TaskCompletionSource<bool>>();

		public AsyncSemaphore(int initialCount)
		{
			if (initialCount < 0) throw new ArgumentOutOfRangeException("initialCount");
			_currentCount = initialCount;
		}

		public Task WaitAsync()
		{
			lock (_waiters)
			{
				if (_currentCount > 0)
				{
					--_currentCount;
					return Completed;
				}

				var waiter = new TaskCompletionSource<bool>();
				_waiters.Enqueue(waiter);
				return waiter.Task;
			}
		}

		public void Release()
		{
			TaskCompletionSource<bool> toRelease = null;
			lock (_waiters)
				if (_waiters.Count > 0)
					toRelease = _waiters.Dequeue();
				else
					++_currentCount;
			// The waiter is completed outside the lock, so continuations that run synchronously do
			// not run while the lock is held.
			toRelease?.SetResult(true);
		}
	}
}
