/*
 * A button that flips a two-way bindable IsChecked flag on each click and raises CheckedChanged
 * whenever that property changes, whether by click or binding.
 */
using System;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
	public class ToggleButton : RippleButton, ICheckedView
	{
		public static readonly BindableProperty IsCheckedProperty =
			BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(ToggleButton), false,
			                        BindingMode.TwoWay);

		public bool IsChecked
		{
			get => (bool)GetValue(IsCheckedProperty);
			set => SetValue(IsCheckedProperty, value);
		}

		public event EventHandler<ToggledEventArgs> CheckedChanged;

		public ToggleButton() => Clicked += (sender, args) => IsChecked = !IsChecked;

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// Catches changes from clicks, bindings and direct sets alike, since all go through
			// the bindable property.
			if (propertyName == IsCheckedProperty.PropertyName)
				OnCheckedChanged();
		}

		protected virtual void OnCheckedChanged() => CheckedChanged?.Invoke(this, new ToggledEventArgs(IsChecked));
	}
}
