/*
 * Code-behind for an account-creation form page. A tap on the parent of the favorite-cinema entry
 * runs the view model's cinema command. Each click on the next button scrolls to the first field
 * the view model reports as failing. All state is read from the view model in the binding context.
 */
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.ViewModels.Login;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Login
{
    public partial class CreateAccountMandatoryPage : ContentPage
    {
        /// <summary>
        /// Casts the binding context on each access, so it must be set to a
        /// CreateAccountMandatoryViewModel before any handler runs; any other type throws.
        /// </summary>
        public CreateAccountMandatoryViewModel ViewModel => (CreateAccountMandatoryViewModel)BindingContext;

        public CreateAccountMandatoryPage()
        {
            InitializeComponent();

            TapGestureRecognizer choseFavoriteCinemaGesture = new TapGestureRecognizer();
            choseFavoriteCinemaGesture.Tapped += delegate (object sender, System.EventArgs args)
            {
                // The tap does nothing when the command is null or CanExecute returns false.
                if (ViewModel.FavoriteCinemasCommand != null && ViewModel.FavoriteCinemasCommand.CanExecute(null))
                {
                    ViewModel.FavoriteCinemasCommand.Execute(null);
                }
            };
            (FavoriteCinemaView.EntryView.Parent as View)?.GestureRecognizers.Add(choseFavoriteCinemaGesture);
            NextButton.Clicked += delegate (object sender, System.EventArgs args)
            {
                ScrollToInvalidView();
            };
        }        

        /// <summary>
        /// Fields are checked in a fixed order, and only the first failing one is scrolled to. For
        /// example, with last name and password both invalid, only LastNameView is shown. An email
        /// counts as failing when it is invalid or already occupied. The scroll is started without
        /// awaiting it.
        /// </summary>
        private void ScrollToInvalidView()
        {
            if (!ViewModel.IsFirstNameValid)
            {
                Functions.ScrollToAsync(MainScrollView, FirstNameView, ScrollToPosition.Start);
            }
            else if (!ViewModel.IsLastNameValid)
            {
                Functions.ScrollToAsync(MainScrollView, LastNameView, ScrollToPosition.Start);
            }
            else if (!ViewModel.IsEmailValid || ViewModel.IsEmailOccupied)
            {
                Functions.ScrollToAsync(MainScrollView, EmailView, ScrollToPosition.Start);
            }
            else if (!ViewModel.IsFavoriteCinemasValid)
            {
                Functions.ScrollToAsync(MainScrollView, FavoriteCinemaView, ScrollToPosition.Start);
            }            
            else if (!ViewModel.IsPasswordValid)
            {
                Functions.ScrollToAsync(MainScrollView, PasswordView, ScrollToPosition.Start);
            }
            else if (!ViewModel.IsRepeatPasswordValid)
            {
                Functions.ScrollToAsync(MainScrollView, RepeatPasswordView, ScrollToPosition.Start);
            }            
        }
    }
}
