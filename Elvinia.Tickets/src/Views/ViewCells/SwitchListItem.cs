/*
 * Lays out a two-column grid in which the label stretches and the switch takes its own width.
 * Property-changed callbacks copy Text and IsChecked into the label and the switch. The switch
 * ignores touches, so a tap falls to the row's tap recognizer and reaches Toggle. The switch moves
 * only when IsChecked changes, whether Toggle flips it here or the command's source writes it back
 * through the binding.
 */
using System.Windows.Input;
using BaseTools.XamarinForms.UI.Effects;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.ViewCells
{
    /// <summary>
    /// Text with a switch showing IsChecked. A tap on the row runs Command when one is set (the
    /// command changes the bound state), otherwise it flips IsChecked, which binds two-way.
    /// </summary>
    public class SwitchListItem : Grid
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SwitchListItem), null,
            propertyChanged: (bindable, oldValue, newValue) => ((SwitchListItem)bindable)._label.Text = (string)newValue);

        /// <summary>
        /// Two-way by default, so a flip made in Toggle reaches a bound source even when the
        /// binding names no mode.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(SwitchListItem), false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SwitchListItem)bindable)._switch.IsToggled = (bool)newValue);

        /// <summary>
        /// There is no callback because the command is only read when a tap arrives.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SwitchListItem));

        private readonly Label _label = new Label { VerticalOptions = LayoutOptions.Center };
        /// <summary>
        /// Input-transparent, so the switch cannot toggle itself and never shows a state other than
        /// IsChecked.
        /// </summary>
        private readonly Switch _switch = new Switch { VerticalOptions = LayoutOptions.Center, InputTransparent = true };

        public SwitchListItem()
        {
            // The padding is 16 on the left, 6 on the top, 14 on the right and 6 on the bottom.
            Padding = new Thickness(16, 6, 14, 6);
            ColumnSpacing = 10;
            // The star column gives the label all the width the auto-sized switch column leaves.
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _label.SetDynamicResource(Label.FontSizeProperty, "HugeFontSize");
            _switch.SetDynamicResource(Switch.OnColorProperty, "MainRedColor");
            Children.Add(_label, 0, 0);
            Children.Add(_switch, 1, 0);
            RippleBackground.SetHasRippleBackground(this, true);

            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, args) => Toggle();
            GestureRecognizers.Add(tap);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        private void Toggle()
        {
            // With no command the item keeps its own state. With a command whose CanExecute
            // returns false, the tap does nothing at all, and IsChecked is not flipped either.
            if (Command == null)
            {
                IsChecked = !IsChecked;
            }
            else if (Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }
    }
}
