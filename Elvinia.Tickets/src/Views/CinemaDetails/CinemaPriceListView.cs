/*
 * A tappable price list row: caption in a star column, chevron in an auto column, tap bound to the
 * row's Command.
 */
using System.Windows.Input;
using BaseTools.XamarinForms.UI.Effects;
using Elvinia.Tickets.Resources;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.CinemaDetails
{
    /// <summary>
    /// The "Price list" row of a cinema; a tap runs Command.
    /// </summary>
    public class CinemaPriceListView : Grid
    {
        /// <summary>
        /// No default, so a tap does nothing until a command is set.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CinemaPriceListView));

        public CinemaPriceListView()
        {
            Padding = new Thickness(16, 12);
            ColumnSpacing = 10;
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var label = new Label { Text = StringResources.CinemaDetails_Pricelist, VerticalOptions = LayoutOptions.Center };
            label.SetDynamicResource(Label.FontSizeProperty, "HugeFontSize");
            Children.Add(label, 0, 0);
            Children.Add(new Image { Source = "ic_chevron.png", WidthRequest = 8, HeightRequest = 14, VerticalOptions = LayoutOptions.Center }, 1, 0);
            RippleBackground.SetHasRippleBackground(this, true);

            var tap = new TapGestureRecognizer();
            // Binding to the view's own property, instead of copying it, lets a command set or
            // replaced later still reach the tap.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(Command), source: this));
            GestureRecognizers.Add(tap);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
    }
}
