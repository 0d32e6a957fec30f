/*
 * Event data carrying lists of selected and unselected items; both start empty and cannot be
 * replaced from outside, only filled.
 */
using System;
using System.Collections.Generic;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class SelectionChangedEventArgs : EventArgs
    {
        #region Properties

        public List<object> SelectedItems { get; private set; } = new List<object>();

        public List<object> UnselectedItems { get; private set; } = new List<object>();

        #endregion
    }
}
