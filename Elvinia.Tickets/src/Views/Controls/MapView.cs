using Xamarin.Forms.Maps;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// A map showing one pin, CurrentLocation, centred in a street-level region.
    /// </summary>
    public class MapView : Map
    {
        private const double RegionDegrees = 0.01;

        private Pin _currentLocation;

        public Pin CurrentLocation
        {
            get => _currentLocation;
            set
            {
                _currentLocation = value;
                Pins.Clear();
                if (value == null)
                    return;
                Pins.Add(value);
                MoveToRegion(new MapSpan(value.Position, RegionDegrees, RegionDegrees));
            }
        }
    }
}
