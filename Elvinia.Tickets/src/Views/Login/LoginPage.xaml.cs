/*
 * Login page whose Apple sign-in control's event is routed to the view model's Apple login.
 */
using System;
using Xamarin.Forms;
using Elvinia.Tickets.Extensions.Xaml;
using Elvinia.Tickets.ViewModels.Login;
using Elvinia.Tickets.Views.Controls;
using BaseTools.XamarinForms.UI.Extensions;
using BaseTools.XamarinForms.UI.Effects;

namespace Elvinia.Tickets.Views.Login
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// The cast throws if BindingContext is set to another type.
        /// </summary>
        public LoginViewModel ViewModel => (LoginViewModel)BindingContext;

        public LoginPage()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates cmdAppleSignIn.
            cmdAppleSignIn.SignIn += CmdAppleSignIn_SignIn;
        }

        /// <summary>
        /// Async void, so exceptions from LoginWithApple are not caught here.
        /// </summary>
        private async void CmdAppleSignIn_SignIn(object sender, EventArgs e)
        {
            await ViewModel.LoginWithApple();
        }
    }
}
