/*
 * Shows a bound Text and, when a Command is bound, runs it on tap with CommandParameter. One tap
 * recognizer is created in the constructor but joins the grid's gesture recognizers only while
 * Command is non-null. The Command property-changed callback adds or removes it.
 */
using System;
using System.Windows.Input;
using BaseTools.XamarinForms.UI.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.ViewCells {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActionListItem : Grid
	{
		public static BindableProperty TextProperty = BindableProperty.Create("Text",
			typeof(string),
			typeof(ActionListItem),
			null, 
			BindingMode.OneWay);

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}
		
		/// <summary>
		/// Changing Command calls OnCommandPropertyChanged, which attaches the tap recognizer, so
		/// without a Command the grid ignores taps.
		/// </summary>
		public static BindableProperty CommandProperty = BindableProperty.Create("Command",
			typeof(ICommand),
			typeof(ActionListItem),
			null,
			BindingMode.OneWay,
			propertyChanged: OnCommandPropertyChanged);

		public ICommand Command {
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}
		
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter",
			typeof(object),
			typeof(ActionListItem),
			null,
			BindingMode.OneWay);

		public object CommandParameter {
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		protected TapGestureRecognizer TapGestureRecognizer { get; set; }

		public ActionListItem()
		{
			InitializeComponent();
			
			TapGestureRecognizer = new TapGestureRecognizer();
			TapGestureRecognizer.Tapped += (sender, args) =>
			{
				// Read at tap time, so the current Command and CommandParameter are used; if
				// CanExecute returns false the tap does nothing.
				if (Command != null && Command.CanExecute(CommandParameter)) {
					Command.Execute(CommandParameter);
				}
			};
		}

		private static void OnCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is ActionListItem item)
			{
				// Null detaches the recognizer, while a non-null value adds it only if absent, so
				// replacing one command with another never registers it twice.
				if (newValue == null)
				{
					item.GestureRecognizers.Remove(item.TapGestureRecognizer);
				}
				else if (!item.GestureRecognizers.Contains(item.TapGestureRecognizer))
				{
					item.GestureRecognizers.Add(item.TapGestureRecognizer);
				}

			}
		}
	}
}
