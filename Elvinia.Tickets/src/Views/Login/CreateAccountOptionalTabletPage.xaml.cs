/*
 * Sets up the tablet form for optional account details: tapping the date-of-birth or gender row
 * opens its picker, a picked date is copied into the bound view model, and Next scrolls to the zip
 * code field when the view model reports it invalid.
 */
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.ViewModels.Login;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Login
{
    public partial class CreateAccountOptionalTabletPage : ContentPage
    {
        public CreateAccountOptionalTabletPage()
        {

    InitializeComponent();

    var dateOfBirthSelectGestureRecognizer = new TapGestureRecognizer();
    dateOfBirthSelectGestureRecognizer.Tapped += (sender, args) =>
    {
        // Focusing the picker is queued on the main thread, which is what opens it.
        Device.BeginInvokeOnMainThread(() =>
        {
            DateOfBirthPicker.Focus();
        });
    };
    (DateOfBirthView.EntryView.Parent as View)?.GestureRecognizers.Add(dateOfBirthSelectGestureRecognizer);

    var genderSelectGestureRecognizer = new TapGestureRecognizer { Command = GenderPicker.OpenCommand };
    (GenderView.EntryView.Parent as View)?.GestureRecognizers.Add(genderSelectGestureRecognizer);

    DateOfBirthPicker.DateSelected += (sender, args) =>
    {
        ViewModel.DateOfBirth = args.NewDate;
    };

    NextButton.Clicked += (sender, args) => ScrollToInvalidView();

        }

        /// <summary>
        /// The cast throws if BindingContext holds any other type.
        /// </summary>
        public CreateAccountOptionalViewModel ViewModel => (CreateAccountOptionalViewModel)BindingContext;

        private void ScrollToInvalidView()
        {

    if (!ViewModel.IsZipCodeValid)
    {
        Functions.ScrollToAsync(MainScrollView, ZipCodeView, ScrollToPosition.MakeVisible, true);
    }

        }
    }
}
