/*
 * Wraps an Action as a Func<Task> that runs the action synchronously when invoked and returns an
 * already completed task.
 */
using System;
using System.Threading.Tasks;

namespace BaseTools.Core.Utility
{
    public static class DelegateConverter
    {
        public static Func<Task> AsAsync(this Action action)
        {
            return () =>
            {
                action();
                return Task.FromResult(false);
            };
        }
    }

}
