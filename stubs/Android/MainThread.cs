// Stand-in for the Android device/SDK surface: the device's main (UI) thread and its message queue. The host makes
// one of its threads the main thread (Prepare, or the first AndroidDevice.Launch) and pumps the queue on it with
// RunPending or RunUntil; work posted from any thread, await continuations on the main thread and delayed
// messages (timers) run there, in order of their due time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Android.OS;

namespace Android.StandIn
{
    public static class MainThread
    {
        private static readonly object Gate = new object();
        private static readonly SortedDictionary<(long Due, long Seq), Action> Queue = new SortedDictionary<(long Due, long Seq), Action>();
        private static long _seq;
        private static int _threadId;

        public static bool IsCurrent => _threadId != 0 && Environment.CurrentManagedThreadId == _threadId;

        internal static bool IsPrepared => _threadId != 0;

        // Makes the calling thread the main thread; await continuations on it come back through the queue.
        public static void Prepare()
        {
            _threadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new MainThreadSynchronizationContext());
        }

        public static void Post(Action action)
        {
            PostDelayed(action, TimeSpan.Zero);
        }

        public static void PostDelayed(Action action, TimeSpan delay)
        {
            lock (Gate)
            {
                Queue.Add((SystemClock.UptimeMillis() + (long)delay.TotalMilliseconds, _seq++), action);
                Monitor.PulseAll(Gate);
            }
        }

        // Runs every message that is due, including those posted meanwhile; returns how many ran.
        public static int RunPending()
        {
            var count = 0;
            while (TryTakeDue(out var action, out _))
            {
                action();
                count++;
            }
            return count;
        }

        // Pumps the queue, waiting for messages, until the condition holds or the timeout passes.
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                RunPending();
                if (condition())
                {
                    return true;
                }
                var left = timeout == Timeout.InfiniteTimeSpan ? long.MaxValue : (long)(timeout - watch.Elapsed).TotalMilliseconds;
                if (left <= 0)
                {
                    return false;
                }
                lock (Gate)
                {
                    if (!TryTakeDue(out _, out var untilNext, peek: true))
                    {
                        Monitor.Wait(Gate, (int)Math.Min(Math.Min(left, untilNext), 50));
                    }
                }
            }
        }

        private static bool TryTakeDue(out Action action, out long untilNext, bool peek = false)
        {
            lock (Gate)
            {
                action = null;
                untilNext = long.MaxValue;
                using (var first = Queue.GetEnumerator())
                {
                    if (!first.MoveNext())
                    {
                        return false;
                    }
                    untilNext = first.Current.Key.Due - SystemClock.UptimeMillis();
                    if (untilNext > 0)
                    {
                        return false;
                    }
                    if (!peek)
                    {
                        action = first.Current.Value;
                        Queue.Remove(first.Current.Key);
                    }
                    return true;
                }
            }
        }

        private sealed class MainThreadSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                MainThread.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsCurrent)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    MainThread.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
