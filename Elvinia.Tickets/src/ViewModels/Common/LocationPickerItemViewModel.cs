/*
 * Picker item for a LocationCinema whose display text is the model's Name. Its combined selection
 * state reads true when the item itself or a subitem is selected.
 */
using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class LocationPickerItemViewModel : PickerItemViewModel
    {
        #region Fields

        private bool _isSubitemSelected;

        public bool _isItemOrSubItemSelected;
        #endregion

        #region Properties

        public LocationCinema Model { get; } = new LocationCinema();

        public bool IsSubitemSelected
        {
            get => _isSubitemSelected;
            set => SetProperty(ref _isSubitemSelected, value);
        }

        #endregion

        #region Constructor

        public LocationPickerItemViewModel(LocationCinema model) : base(model?.Name)
        {
            // A null model leaves the base text null and substitutes an empty LocationCinema, so
            // Model is never null.
            Model = model ?? new LocationCinema();
        }

        public bool IsItemOrSubitemSelected
        {
            get => IsSelected || IsSubitemSelected;
            set => SetProperty(ref _isItemOrSubItemSelected, IsSelected || IsSubitemSelected);
        }


        #endregion
    }
}
