/*
 * Code-behind that exposes the binding context as a typed view model and makes taps on the
 * date-of-birth and gender rows open their pickers.
 */
using Elvinia.Tickets.ViewModels;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.PersonalData
{
    public partial class PersonalDataEditPage : ContentPage
    {
        public PersonalDataEditViewModel ViewModel => (PersonalDataEditViewModel) BindingContext;

        public PersonalDataEditPage()
        {
            // Must run first: it creates DateOfBirthView, GenderView and both pickers used below.
            InitializeComponent();
                
            // Attached to the entry's parent so the whole row responds, and skipped when that
            // parent isn't a View.
            var dateOfBirthViewClickGesture = new TapGestureRecognizer();
            dateOfBirthViewClickGesture.Tapped += (sender, args) => Device.BeginInvokeOnMainThread(() =>
            {
                DateOfBirthPicker.Focus();
            });
            (DateOfBirthView.EntryView.Parent as View)?.GestureRecognizers.Add(dateOfBirthViewClickGesture);

            // The picker's own open command runs on tap, with no handler.
            var genderViewClickGesture = new TapGestureRecognizer{ Command = GenderPicker.OpenCommand };
            (GenderView.EntryView.Parent as View)?.GestureRecognizers.Add(genderViewClickGesture);
        }
	}
}
