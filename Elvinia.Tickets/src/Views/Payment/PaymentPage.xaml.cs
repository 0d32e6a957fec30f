/*
 * A Xamarin.Forms payment page that disables back-swipe and routes the hardware back button to its
 * view model's GoBack(false) rather than letting the platform leave the page.
 */
using Elvinia.Tickets.Extensions.Xaml;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.Views.Common;
using Elvinia.Tickets.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Payment
{
    public partial class PaymentPage : ContentPage, IPageBackswipe
    {
        PaymentViewModel ViewModel => BindingContext as PaymentViewModel;

        public PaymentPage()
        {
            InitializeComponent();
        }

        public bool GetIsBackswipeEnabled()
        {
            return false;
        }

        public void OnBackswipeFinished()
        {
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel?.GoBack(false);
            // Returning true marks the press as handled, so the platform never navigates back
            // itself, even when the binding context is not a PaymentViewModel and nothing runs.
            return true;
        }
    }
}
