/*
 * Invokes an EventHandler or EventHandler<T> with the given sender and arguments, returning
 * without action when no handler is attached, so callers can skip null checks.
 */
using System;

namespace BaseTools.Core.Utility
{
    public static class EventHelper
    {
        public static void CallEvent(this EventHandler eventHandler, object sender, EventArgs args)
        {
            if (eventHandler == null) return;

            eventHandler(sender, args);
        }

        public static void CallEvent<TEventArgs>(this EventHandler<TEventArgs> eventHandler, object sender, TEventArgs args)
        {
            if (eventHandler == null) return;

            eventHandler(sender, args);
        }
    }
}
