/*
 * A Xamarin.Forms page shown after account creation that turns off backswipe and sends the
 * hardware back button to its view model's GoBackCommand instead of the default navigation.
 */
#region Using Directives

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace Elvinia.Tickets.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountCreatedPage : ContentPage, Common.IPageBackswipe
    {
        public AccountCreatedPage()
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
            // With any other binding context the press is still swallowed, so the page stays put.
            if (!(BindingContext is ViewModels.Login.AccountCreatedViewModel viewModel))
                return true;

            BaseTools.Core.Utility.CommandHelper.InvokeSafe(viewModel.GoBackCommand, true);
            return true;
        }
    }
}
