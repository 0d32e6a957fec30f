/*
 * Page shown when an order fails: it slides in from the bottom over 300 ms, turns off swipe-back,
 * and sends the back button to the view model's GoBack.
 */
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Payment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderFailedPage : ContentPage, IPageTransition, IPageBackswipe
    {
        /// <summary>
        /// Throws if BindingContext is some other type; a null context yields null.
        /// </summary>
        private OrderFailedViewModel ViewModel => (OrderFailedViewModel)BindingContext;

        public AnimationType Type => AnimationType.SlideFromBottom;

        public double Duration => 300;

        public OrderFailedPage ()
        {
            InitializeComponent ();
        }

        public bool GetIsBackswipeEnabled ()
            => false;

        public void OnBackswipeFinished ()
        {
        }

        protected override bool OnBackButtonPressed ()
        {
            ViewModel?.GoBack (false);
            // Returning true blocks the default pop, even when no view model is bound.
            return true;
        }
    }
}
