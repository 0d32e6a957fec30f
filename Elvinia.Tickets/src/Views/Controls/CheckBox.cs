/*
 * An image toggle whose IsChecked change updates Source and then raises CheckedChanged. Source is
 * always chosen from the two image properties by IsChecked, and any of the three changing
 * recomputes it.
 */
using System;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// An image toggle showing CheckedSource or UncheckedSource. A tap runs Command when one is set
    /// (the command changes the bound state itself), otherwise it flips IsChecked.
    /// </summary>
    public class CheckBox : ImageButton, ICheckedView
    {
        /// <summary>
        /// Two-way by default, so a tap that flips IsChecked writes back to the bound source.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CheckBox)b).OnCheckedChanged());

        public static readonly BindableProperty CheckedSourceProperty = BindableProperty.Create(nameof(CheckedSource), typeof(ImageSource), typeof(CheckBox), null,
            propertyChanged: (b, o, n) => ((CheckBox)b).UpdateSource());

        public static readonly BindableProperty UncheckedSourceProperty = BindableProperty.Create(nameof(UncheckedSource), typeof(ImageSource), typeof(CheckBox), null,
            propertyChanged: (b, o, n) => ((CheckBox)b).UpdateSource());

        public event EventHandler<ToggledEventArgs> CheckedChanged;

        public CheckBox()
        {
            BackgroundColor = Color.Transparent;
            // With a command set, the tap leaves IsChecked untouched; only the command (run by
            // ImageButton) may change it.
            Clicked += (sender, e) =>
            {
                if (Command == null)
                    IsChecked = !IsChecked;
            };
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public ImageSource CheckedSource
        {
            get => (ImageSource)GetValue(CheckedSourceProperty);
            set => SetValue(CheckedSourceProperty, value);
        }

        public ImageSource UncheckedSource
        {
            get => (ImageSource)GetValue(UncheckedSourceProperty);
            set => SetValue(UncheckedSourceProperty, value);
        }

        /// <summary>
        /// The image is updated before the event, so handlers already see the new picture.
        /// </summary>
        private void OnCheckedChanged()
        {
            UpdateSource();
            CheckedChanged?.Invoke(this, new ToggledEventArgs(IsChecked));
        }

        private void UpdateSource() => Source = IsChecked ? CheckedSource : UncheckedSource;
    }
}
