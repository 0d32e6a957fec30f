/*
 * Selectable picker entry with observable IsSelected and Text, an optional untyped AssociatedData
 * payload, and a ToString that returns Text.
 */
using BaseTools.Core.Common;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class PickerItemViewModel : ObservableObject, IPickerItemViewModel
    {
        #region Fields

        private bool _isSelected;
        private string _text;

        #endregion



        #region Properties

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        #endregion



        #region Constructor

        /// <summary>
        /// AssociatedData stays null with this constructor.
        /// </summary>
        public PickerItemViewModel(string text) : this(text, null) { }

        public PickerItemViewModel(string text, object associatedData)
        {
            Text = text;
            AssociatedData = associatedData;
        }

        #endregion



        #region Overrides

        /// <summary>
        /// This property is not observable: assigning it raises no PropertyChanged, unlike Text and
        /// IsSelected.
        /// </summary>
        public object AssociatedData { get ; set; }

        #endregion



        #region Methods

        /// <summary>
        /// Lets controls that display items through ToString show Text.
        /// </summary>
        public override string ToString() => Text;

        #endregion
    }
}
