using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Resources;

namespace Elvinia.Tickets.ViewModels.Common
{
    /// <summary>
    /// The "all locations" entry, the default choice of a location filter.
    /// </summary>
    public class AllLocationsPickerItemViewModel : LocationPickerItemViewModel
    {
        public AllLocationsPickerItemViewModel() : base(GetDefault())
        {
        }

        public static LocationCinema GetDefault()
        {
            return new LocationCinema { Type = LocationCinemaType.AllLocations, Name = StringResources.Picker_AllLocations };
        }
    }
}
