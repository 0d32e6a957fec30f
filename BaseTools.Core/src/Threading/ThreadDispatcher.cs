/*
 * Runs work on the main thread through an IMainThreadService resolved once, when this class is
 * first used. The Post methods always queue the work, while the Invoke methods run it inline when
 * already on the main thread. The Task-returning forms complete only after the work, including its
 * awaited part, finishes, and they carry its exception.
 */
using System;
using System.Threading.Tasks;
using BaseTools.Core.DI;
using BaseTools.Core.Services;
using BaseTools.Core.Utility;

namespace BaseTools.Core.Threading
{
    /// <summary>
    /// Invokes actions on main thread
    /// </summary>
    public static class ThreadDispatcher
    {
        public static bool IsMainThread => ThreadService.IsMainThread;

        /// <summary>
        /// Resolved in the static initializer, so a failure to resolve surfaces as a type
        /// initialization error on first use of the class.
        /// </summary>
        private static IMainThreadService ThreadService { get; } = ServiceFactory.Instance.Resolve<IMainThreadService>();

        public static Task PostToMainThread(Action action)
        {
            return PostToMainThread(action.AsAsync());
        }

        public static Task PostToMainThread(Func<Task> asyncAction)
        {
            var taskSource = new TaskCompletionSource<bool>();

            // The posted delegate awaits the work and completes taskSource, so the returned task
            // reflects the async work rather than the moment it was queued.
            ThreadService.BeginPostToMainThread(async () =>
            {
                try
                {
                    await asyncAction();

                    taskSource.SetResult(true);
                }
                catch (Exception ex)
                {
                    // The exception is routed into the returned task instead of escaping the
                    // posted delegate.
                    taskSource.SetException(ex);
                }
            });

            return taskSource.Task;
        }

        public static Task InvokeInMainThread(Action action)
        {
            return InvokeInMainThread(action.AsAsync());
        }
        
        public static async Task InvokeInMainThread(Func<Task> asyncAction)
        {
            // On the main thread the work is awaited directly instead of being queued.
            if (IsMainThread)
            {
                await asyncAction();
                return;
            }
            
            await PostToMainThread(asyncAction);
        }

        /// <summary>
        /// Runs synchronously when already on the main thread; otherwise it queues the action and
        /// returns without waiting.
        /// </summary>
        public static void BeginInvokeInMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                ThreadService.BeginPostToMainThread(action);
            }
        }

        public static void BeginPostToMainThread(Action action)
        {
            ThreadService.BeginPostToMainThread(action);
        }
    }
}
