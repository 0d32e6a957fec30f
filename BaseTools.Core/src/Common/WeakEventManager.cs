/*
 * Stores each handler as a weak reference to its target plus its MethodInfo, grouped by event
 * name. A source calls HandleEvent to invoke whatever subscribers are still alive. Static handlers
 * have no target and are stored with a null reference. Every access to the dictionary goes through
 * a lock on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BaseTools.Core.Common
{
    /// <summary>
    /// Keeps event subscribers weakly, so a long-lived source does not hold its listeners alive.
    /// </summary>
    public class WeakEventManager
    {
        private readonly Dictionary<string, List<(WeakReference Target, MethodInfo Method)>> _handlers =
            new Dictionary<string, List<(WeakReference, MethodInfo)>>();

        public void AddEventHandler(Delegate handler, string eventName)
        {
            lock (_handlers)
            {
                if (!_handlers.TryGetValue(eventName, out var list))
                {
                    _handlers[eventName] = list = new List<(WeakReference, MethodInfo)>();
                }
                // A handler's method must take (sender, args), because HandleEvent invokes it with
                // exactly those two arguments.
                list.Add((handler.Target == null ? null : new WeakReference(handler.Target), handler.GetMethodInfo()));
            }
        }

        public void RemoveEventHandler(Delegate handler, string eventName)
        {
            lock (_handlers)
            {
                if (_handlers.TryGetValue(eventName, out var list))
                {
                    // Matches the method and the same target instance, and removes only the first
                    // match. For a static handler, both targets are null and compare equal.
                    var index = list.FindIndex(h => h.Method == handler.GetMethodInfo() && h.Target?.Target == handler.Target);
                    if (index >= 0)
                        list.RemoveAt(index);
                }
            }
        }

        public void HandleEvent(object sender, object args, string eventName)
        {
            List<(object Target, MethodInfo Method)> toInvoke;
            lock (_handlers)
            {
                if (!_handlers.TryGetValue(eventName, out var list))
                    return;

                // Entries whose target has been collected are pruned on each raise.
                list.RemoveAll(h => h.Target != null && !h.Target.IsAlive);
                // The snapshot takes strong references to the live targets, so none of them can be
                // collected before their invoke. Calling outside the lock lets handlers add or
                // remove subscriptions.
                toInvoke = list.Select(h => (h.Target?.Target, h.Method)).ToList();
            }

            foreach (var (target, method) in toInvoke)
            {
                // A target collected between the prune and the snapshot reads as null and is
                // skipped. Exceptions from a handler arrive wrapped in TargetInvocationException,
                // as reflection does.
                if (method.IsStatic || target != null)
                    method.Invoke(target, new[] { sender, args });
            }
        }
    }
}
