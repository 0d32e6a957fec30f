using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// An icon button for a NavigationBar's right side; a tap runs Command with CommandParameter.
    /// </summary>
    public class NavigationBarButton : ImageButton
    {
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(NavigationBarButton), null,
            propertyChanged: (b, o, n) => ((NavigationBarButton)b).Source = (ImageSource)n);

        public NavigationBarButton()
        {
            BackgroundColor = Color.Transparent;
            Padding = 10;
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
    }
}
