// Stand-in for the unserved package Xamarin.Forms.Maps: a map view that holds its pins and the region
// it shows; there are no map tiles here.
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public enum PinType
    {
        Generic,
        Place
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public Position Position { get; set; }
    }

    public class MapSpan
    {
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }
    }

    public class Map : View
    {
        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
            OnPropertyChanged(nameof(VisibleRegion));
        }

        // Nothing lays views out here; the map takes the screen's width and its requested height once
        // the page holding it appears, as its renderer would size it.
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Application.Current == null)
                return;
            Application.Current.PageAppearing -= OnPageAppearing;
            if (Parent != null)
                Application.Current.PageAppearing += OnPageAppearing;
        }

        private void OnPageAppearing(object sender, Page page)
        {
            Element element = this;
            while (element != null && element != page)
                element = element.Parent;
            if (element != null && Width < 0)
                Layout(new Rectangle(0, 0, Device.Info.ScaledScreenSize.Width, HeightRequest));
        }
    }
}
