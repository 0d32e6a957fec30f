/*
 * A list row with a text and a checked state, both set through ObservableObject's SetProperty;
 * both properties are virtual, so subclasses can override them.
 */
using BaseTools.Core.Common;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class CheckBoxListItemViewModel : ObservableObject, IListItemViewModel
    {
        private string _text;
        private bool _isChecked;

        /// <summary>
        /// The constructor writes the fields directly, bypassing SetProperty for the initial
        /// values.
        /// </summary>
        public CheckBoxListItemViewModel(string text, bool isChecked)
        {
            _text = text;
            _isChecked = isChecked;
        }

        public virtual string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        public virtual bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }
    }
}
