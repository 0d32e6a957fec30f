/*
 * Gives a tab an identifier of any type and a display label fixed at construction, plus a selected
 * flag whose changes are announced to bindings.
 */
using BaseTools.Core.Common;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class TabItemViewModel<T> : ObservableObject
    {
        #region Fields & Properties
        public T Id { get; }
        public string Text { get; }
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
        #endregion

        #region Constructor
        public TabItemViewModel(T id, string text)
        {
            Id = id;
            Text = text;
        }
        #endregion
    }
}
