// Stand-in for the unserved package Rg.Plugins.Popup: a page shown over the app by PopupNavigation, which
// the back button closes.
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty HasSystemPaddingProperty =
            BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool HasSystemPadding
        {
            get => (bool)GetValue(HasSystemPaddingProperty);
            set => SetValue(HasSystemPaddingProperty, value);
        }

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>
        /// Insets of system bars; a headless screen has none.
        /// </summary>
        public Thickness SystemPadding => default(Thickness);

        /// <summary>
        /// The back button closes the popup, as the plugin does on Android.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            PopupNavigation.Instance.RemovePageAsync(this);
            return true;
        }
    }
}
