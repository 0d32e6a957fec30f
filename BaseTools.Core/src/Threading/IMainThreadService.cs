/*
 * Reports whether code runs on the main thread and queues actions onto it.
 */
using System;

namespace BaseTools.Core.Threading
{
    public interface IMainThreadService
    {
        bool IsMainThread { get; }

        void BeginPostToMainThread(Action action);
    }
}
