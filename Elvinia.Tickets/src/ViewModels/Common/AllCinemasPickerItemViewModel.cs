using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Resources;

namespace Elvinia.Tickets.ViewModels.Common
{
    /// <summary>
    /// The "all favourite cinemas" entry of a location filter.
    /// </summary>
    public class AllCinemasPickerItemViewModel : LocationPickerItemViewModel
    {
        public AllCinemasPickerItemViewModel()
            : base(new LocationCinema { Type = LocationCinemaType.AllCinemas, Name = StringResources.Picker_AllCinemas })
        {
        }
    }
}
