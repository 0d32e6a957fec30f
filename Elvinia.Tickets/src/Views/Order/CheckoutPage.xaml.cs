/*
 * Leaves back navigation to the bound CheckoutViewModel: back-swipe is allowed only before payment
 * starts, and the back button goes to the view model.
 */
using Elvinia.Tickets.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Order
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckoutPage : ContentPage, Common.IPageBackswipe
    {
        private CheckoutViewModel ViewModel => BindingContext as CheckoutViewModel;

        public CheckoutPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gives false when no CheckoutViewModel is bound, because null compared with false is
        /// false.
        /// </summary>
        public bool GetIsBackswipeEnabled() => ViewModel?.IsPaymentStarted == false;

        public void OnBackswipeFinished() { }

        protected override bool OnBackButtonPressed()
        {
            ViewModel?.GoBack(false);
            // Returning true cancels the default back navigation, so only GoBack acts.
            return true;
        }
    }
}
