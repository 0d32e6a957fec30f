/*
 * Pairs a callback with an id and a foreground-only flag; only code in the same assembly can
 * create one, set IsStarted or run the callback.
 */
using System;

namespace AdvancedTimerPlugin.Abstractions
{
    public class AdvancedTimer
    {
        private readonly Action _callback;

        public bool IsStarted { get; internal set; } = true;

        internal AdvancedTimer(int timerId, Action callback, bool isForegroundOnly)
        {
            TimerId = timerId;
            IsForegroundOnly = isForegroundOnly;
            _callback = callback;
        }

        internal int TimerId { get; }

        internal bool IsForegroundOnly { get; }

        internal void Fire()
        {
            // When the callback is null, Fire does nothing.
            _callback?.Invoke();
        }
    }
}
