/*
 * Builds a vertical stack with a one-unit separator above a centered horizontal row of three icon
 * and caption pairs. Captions are looked up once, in the constructor, through
 * StringResourceExtension. The separator color and the caption size and color come from dynamic
 * resources, so they follow later changes to those resources. The HasTopSeparator callback only
 * switches the visibility of the separator that is already built.
 */
using Elvinia.Tickets.Extensions.Xaml;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.ViewCells
{
    /// <summary>
    /// Explains the session icons: bookable online, at the desk only, or locked. A separator line
    /// sits on top unless HasTopSeparator is false.
    /// </summary>
    public class ShoppingLegendView : StackLayout
    {
        /// <summary>
        /// The callback runs only when the value changes, so the default of true needs no callback:
        /// the separator simply starts visible.
        /// </summary>
        public static readonly BindableProperty HasTopSeparatorProperty = BindableProperty.Create(nameof(HasTopSeparator), typeof(bool), typeof(ShoppingLegendView), true,
            propertyChanged: (bindable, oldValue, newValue) => ((ShoppingLegendView)bindable)._separator.IsVisible = (bool)newValue);

        /// <summary>
        /// One unit high, so it draws as a thin line whose color is set in the constructor.
        /// </summary>
        private readonly BoxView _separator = new BoxView { HeightRequest = 1 };

        public ShoppingLegendView()
        {
            // No spacing, so the separator sits directly on top of the row of items.
            Spacing = 0;
            _separator.SetDynamicResource(BoxView.ColorProperty, "ListSeparatorColor");
            // The padding is 16 on the left and right and 8 on the top and bottom; the 16 spacing
            // separates the three items.
            var items = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 16, Padding = new Thickness(16, 8), HorizontalOptions = LayoutOptions.Center };
            items.Children.Add(CreateItem("ic_shopping_online.png", "ShoppingLegend_Online"));
            items.Children.Add(CreateItem("ic_shopping_desk.png", "ShoppingLegend_Desk"));
            items.Children.Add(CreateItem("ic_shopping_locked.png", "ShoppingLegend_Locked"));
            // Added first, so the separator is drawn above the items.
            Children.Add(_separator);
            Children.Add(items);
        }

        public bool HasTopSeparator
        {
            get => (bool)GetValue(HasTopSeparatorProperty);
            set => SetValue(HasTopSeparatorProperty, value);
        }

        private static View CreateItem(string icon, string resourceKey)
        {
            // ProvideValue gets no service provider, and the caption is set only here, so it does
            // not change afterwards.
            var label = new Label { Text = (string)new StringResourceExtension { ResourceKey = resourceKey }.ProvideValue(null), VerticalOptions = LayoutOptions.Center };
            label.SetDynamicResource(Label.FontSizeProperty, "SmallFontSize");
            label.SetDynamicResource(Label.TextColorProperty, "LabelGrayColor");
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 4,
                Children = { new Image { Source = icon, WidthRequest = 16, HeightRequest = 16, VerticalOptions = LayoutOptions.Center }, label }
            };
        }
    }
}
