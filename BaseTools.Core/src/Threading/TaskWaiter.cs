using System;
using System.Threading.Tasks;

namespace BaseTools.Core.Threading
{
    public static class TaskWaiter
    {
        /// <summary>
        /// Wait task synchronously.
        /// </summary>
        /// <param name="task">Task to wait</param>
        public static void WaitSynchronously(this Task task)
        {
            // Blocks the calling thread; on the main thread this deadlocks if the task needs that
            // thread to finish.
            try
            {
                task.Wait();
            }
            catch (AggregateException ex)
            {
                HandleExceptions(ex);
            }
        }

        /// <summary>
        /// Wait task synchronously.
        /// </summary>
        /// <typeparam name="TResult">Task result type</typeparam>
        /// <param name="task">Task to wait</param>
        /// <returns>Task result</returns>
        public static TResult WaitSynchronously<TResult>(this Task<TResult> task)
        {
            var result = default(TResult);

            try
            {
                result = task.Result;
            }
            catch (AggregateException ex)
            {
                HandleExceptions(ex);
            }

            return result;
        }

        private static void HandleExceptions(AggregateException ex)
        {
            // Only the first inner exception is rethrown, unwrapped from the AggregateException.
            foreach (var e in ex.InnerExceptions)
            {
                throw e;
            }
        }
    }
}
