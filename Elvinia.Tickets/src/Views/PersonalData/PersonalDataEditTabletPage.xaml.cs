/*
 * Makes the whole date-of-birth and gender fields tappable on the tablet edit page: a tap on the
 * date field's container focuses the date picker on the main thread, and a tap on the gender
 * container runs the gender picker's open command.
 */
using Elvinia.Tickets.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.PersonalData
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PersonalDataEditTabletPage : ContentPage
	{
		/// <summary>
		/// The cast throws if BindingContext is set to another type, and the property returns null
		/// while no context is set.
		/// </summary>
		public PersonalDataEditViewModel ViewModel => (PersonalDataEditViewModel)BindingContext;

		public PersonalDataEditTabletPage ()
		{
			// Must run first, because the named controls used below are created here.
			InitializeComponent ();

			//Make whole textfield clickable
			TapGestureRecognizer tapGestureRecognizerDateOfBirth = new TapGestureRecognizer();
			tapGestureRecognizerDateOfBirth.Tapped += (sender, args) =>
			{
				// open picker
				Device.BeginInvokeOnMainThread(() => { DateOfBirthPicker.Focus(); });
			};
			(DateOfBirthView.EntryView.Parent as View)?.GestureRecognizers.Add(tapGestureRecognizerDateOfBirth);

			// As with the date field, nothing is attached when the entry's parent is not a View.
			TapGestureRecognizer tapGestureRecognizerGender = new TapGestureRecognizer()
			{
				Command = GenderPicker.OpenCommand
			};
			(GenderView.EntryView.Parent as View)?.GestureRecognizers.Add(tapGestureRecognizerGender);
		}
	}
}
