/*
 * Old and new value of a change, as raised by DataStatusViewModel.DataChanged.
 */
using System;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public T OldValue { get; set; }

        public T NewValue { get; set; }
    }
}
