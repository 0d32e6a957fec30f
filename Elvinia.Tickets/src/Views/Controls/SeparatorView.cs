using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// One-unit-high line filling the available width, coloured by the ListSeparatorColor resource.
    /// </summary>
    public class SeparatorView : BoxView
    {
        public SeparatorView()
        {
            HeightRequest = 1;
            HorizontalOptions = LayoutOptions.Fill;
            SetDynamicResource(ColorProperty, "ListSeparatorColor");
        }
    }
}
