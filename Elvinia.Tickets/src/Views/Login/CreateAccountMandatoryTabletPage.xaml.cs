/*
 * Tablet account-creation form page that opens the favourite-cinema picker when the cinema entry's
 * container is tapped, and scrolls to the first invalid field when Next is clicked. Both handlers
 * read the view model from BindingContext, so it must be set before any tap or click.
 */
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.ViewModels.Login;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateAccountMandatoryTabletPage : ContentPage
    {
        /// <summary>
        /// Casts BindingContext on every access, so a context of another type throws here.
        /// </summary>
        public CreateAccountMandatoryViewModel ViewModel => (CreateAccountMandatoryViewModel) BindingContext;

        public CreateAccountMandatoryTabletPage()
        {
            InitializeComponent();

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, args) =>
            {
                // A null or non-executable command makes the tap do nothing.
                if (ViewModel.FavoriteCinemasCommand != null && ViewModel.FavoriteCinemasCommand.CanExecute(null))
                { ViewModel.FavoriteCinemasCommand.Execute(null); }
            };

            (FavoriteCinemaView.EntryView.Parent as View)?.GestureRecognizers.Add(tapGestureRecognizer);
            // Runs on every click, whether or not any field is invalid.
            NextButton.Clicked += (sender, args) => { ScrollToInvalidView(); };
        }

        private void ScrollToInvalidView()
        {
            // Checks follow the form's top-to-bottom order, and only the first failing field is
            // scrolled to; an e-mail already in use counts as invalid.
            if (!ViewModel.IsFirstNameValid)
            { Functions.ScrollToAsync(MainScrollView, FirstNameView, ScrollToPosition.MakeVisible, true); }

            else if (!ViewModel.IsLastNameValid)
            { Functions.ScrollToAsync(MainScrollView, LastNameView, ScrollToPosition.MakeVisible, true); }

            else if (!ViewModel.IsEmailValid || ViewModel.IsEmailOccupied)
            { Functions.ScrollToAsync(MainScrollView, EmailView, ScrollToPosition.MakeVisible, true); }

            else if (!ViewModel.IsFavoriteCinemasValid)
            { Functions.ScrollToAsync(MainScrollView, FavoriteCinemaView, ScrollToPosition.MakeVisible, true); }

            else if (!ViewModel.IsPasswordValid)
            { Functions.ScrollToAsync(MainScrollView, PasswordView, ScrollToPosition.MakeVisible, true); }

            else if (!ViewModel.IsRepeatPasswordValid)
            { Functions.ScrollToAsync(MainScrollView, RepeatPasswordView, ScrollToPosition.MakeVisible, true); }
        }
    }
}
