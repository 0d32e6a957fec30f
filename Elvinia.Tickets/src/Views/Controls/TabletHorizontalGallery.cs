/*
 * Lays the items of ItemsSource out in a horizontally scrolling row, each as a fixed 180x120 image
 * cropped to fill. Every item is expected to expose Url for the image and Command for taps, and a
 * tap passes the item itself as the parameter.
 */
using System.Collections;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// A horizontal strip of the Url images of ItemsSource; a tap runs the item's Command with the
    /// item.
    /// </summary>
    public class TabletHorizontalGallery : ScrollView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(TabletHorizontalGallery), null);

        private const double ImageHeight = 120;
        private const double ImageWidth = 180;

        public TabletHorizontalGallery()
        {
            Orientation = ScrollOrientation.Horizontal;
            var strip = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 8 };
            // The template builds a new image and tap recognizer for each item, bound to that item
            // as its binding context.
            BindableLayout.SetItemTemplate(strip, new DataTemplate(() =>
            {
                var image = new CachedImage { Aspect = Aspect.AspectFill, WidthRequest = ImageWidth, HeightRequest = ImageHeight };
                image.SetBinding(Image.SourceProperty, "Url");
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, "Command");
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                image.GestureRecognizers.Add(tap);
                return image;
            }));
            // The strip binds to this control's own ItemsSource instead of copying it once, so
            // later assignments reach the strip.
            strip.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(ItemsSource), source: this));
            Content = strip;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
    }
}
