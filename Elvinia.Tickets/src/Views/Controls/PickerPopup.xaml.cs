/*
 * A popup page that exposes its list view publicly for other code to use.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickerPopup : PopupPage
    {
        public ListView ListView => ItemsListView;

        /// <summary>
        /// InitializeComponent loads the XAML and assigns ItemsListView, so ListView is only usable
        /// afterwards.
        /// </summary>
        public PickerPopup() => InitializeComponent();
    }
}
