/*
 * Code-behind for an optional account-details page: taps on the date-of-birth and gender fields
 * open their pickers, a picked date is copied into the view model, and pressing Next scrolls to
 * the zip code field when it is invalid.
 */
using Elvinia.Tickets.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateAccountOptionalPage : ContentPage
    {
        /// <summary>
        /// Casts BindingContext on each access, so the context must already be a
        /// CreateAccountOptionalViewModel when the handlers below run.
        /// </summary>
        public ViewModels.Login.CreateAccountOptionalViewModel ViewModel => (ViewModels.Login.CreateAccountOptionalViewModel) BindingContext;

        public CreateAccountOptionalPage() {
            InitializeComponent();

            TapGestureRecognizer dateOfBirthViewTapGestureRecognizer = new TapGestureRecognizer {
                
            };
            
            dateOfBirthViewTapGestureRecognizer
                .Tapped += (sender, args) => {
                    // Focusing the date picker is what opens its selection dialog.
                    Device.BeginInvokeOnMainThread(() => DateOfBirthPicker.Focus());
                };

            // The recognizer goes on the entry's parent so taps anywhere in that area count; it is
            // not added when As<View>() yields null.
            DateOfBirthView.EntryView.Parent.As<View>()?.GestureRecognizers.Add(dateOfBirthViewTapGestureRecognizer);

            TapGestureRecognizer genderViewTapGestureRecognizer = new TapGestureRecognizer {
                Command = GenderPicker.OpenCommand
            };

            GenderView.EntryView.Parent.As<View>()?.GestureRecognizers.Add(genderViewTapGestureRecognizer);
            
            DateOfBirthPicker
                .DateSelected += (sender, args) => {
                    ViewModel.DateOfBirth = args.NewDate;
                };

            NextButton
                .Clicked += (sender, args) => {
                    ScrollToInvalidView();
                };

        }

        private void ScrollToInvalidView() {
            // Only zip code validity is checked, so no other field triggers a scroll.
            if(ViewModel.IsZipCodeValid == false) {
                Functions.ScrollToAsync(MainScrollView, ZipCodeView, ScrollToPosition.Start);
                return;
            }
        }
    }
}
