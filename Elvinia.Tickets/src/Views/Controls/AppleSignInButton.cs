using System;
using Elvinia.Tickets.Resources;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// "Sign in with Apple" button with the Apple logo as Source; a tap raises SignIn and runs
    /// Command.
    /// </summary>
    public class AppleSignInButton : RippleImageButton
    {
        public event EventHandler SignIn;

        public AppleSignInButton()
        {
            Text = StringResources.AppleSignIn_ConfirmTitle;
            Clicked += (sender, e) => SignIn?.Invoke(this, EventArgs.Empty);
        }
    }
}
