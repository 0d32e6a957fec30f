/*
 * Wraps a data object with a selection flag. Setting IsSelected raises SelectionChanged only when
 * the value really changes, while ChangeSelectionSilent writes the flag without any notification.
 */
using System;
using BaseTools.Core.Common;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class SelectableItem : ObservableObject
    {
        private bool _isSelected;

        public object Data { get; set; }
        public Type Type { get; set; }
        public object UniqueId { get; set; }

        /// <summary>
        /// Bypasses both PropertyChanged and SelectionChanged, so CopySelectionStatus can carry
        /// selection over without reporting it as new.
        /// </summary>
        internal void ChangeSelectionSilent(bool isSelected)
        {
            _isSelected = isSelected;
        }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if(SetProperty(ref _isSelected, value))
                    SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public bool IsSelectionSupported { get; set; }
        public event EventHandler SelectionChanged;
    }
}
