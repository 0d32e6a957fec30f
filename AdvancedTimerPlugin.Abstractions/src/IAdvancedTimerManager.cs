/*
 * Starts timers from an interval and a callback, and cancels one timer or all of them.
 */
using System;

namespace AdvancedTimerPlugin.Abstractions
{
    public interface IAdvancedTimerManager
    {
        AdvancedTimer StartNew(TimeSpan interval, Action callback, bool isForegroundOnly);
        void Cancel(AdvancedTimer timer);
        void CancelAll();
    }
}
