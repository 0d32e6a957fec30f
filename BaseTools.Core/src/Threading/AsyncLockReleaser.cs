/*
 * Disposable handle that frees an AsyncLock slot. Its field is cleared under a lock, so repeated
 * or concurrent Dispose calls release the semaphore at most once.
 */
using System;

namespace BaseTools.Core.Threading
{
    public sealed class AsyncLockReleaser : IDisposable
    {
        private AsyncSemaphore _semaphoreForReleasing;
        private readonly object _disposeLocker = new object();

        internal AsyncLockReleaser(AsyncSemaphore semaphore)
        {
            _semaphoreForReleasing = semaphore;
        }

        public void Dispose()
        {
            AsyncSemaphore semaphoreForReleasing = null;

            // The outer check skips the lock once disposed; the inner one decides which concurrent
            // caller takes the semaphore. Release runs after the lock is left.
            if (_semaphoreForReleasing != null)
            {
                lock (_disposeLocker)
                {
                    if (_semaphoreForReleasing != null)
                    {
                        semaphoreForReleasing = _semaphoreForReleasing;
                        _semaphoreForReleasing = null;
                    }
                }
            }

           semaphoreForReleasing?.Release();
        }
    }
}
