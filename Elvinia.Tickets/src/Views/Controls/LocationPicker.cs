using System.Linq;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// Picker of locations and cinemas; the "all" entries also show a selected sub-item.
    /// </summary>
    public class LocationPicker : Picker
    {
        public LocationPicker()
        {
            Icon = "ic_pin_normal.png";
            IconActive = "ic_pin_active.png";
        }

        protected override void UpdateItemsSelection()
        {
            base.UpdateItemsSelection();
            // The setter ignores its value and re-reads IsSelected || IsSubitemSelected.
            foreach (var item in Items?.OfType<LocationPickerItemViewModel>() ?? Enumerable.Empty<LocationPickerItemViewModel>())
                item.IsItemOrSubitemSelected = true;
        }
    }
}
