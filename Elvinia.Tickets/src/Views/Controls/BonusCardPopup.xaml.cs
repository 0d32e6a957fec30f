/*
 * Code-behind for a popup page that builds its compiled XAML layout, then binds it to its own new
 * view model.
 */
using Elvinia.Tickets.ViewModels;

using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BonusCardPopup : PopupPage
    {
        public BonusCardPopup()
        {
            InitializeComponent();

            // Each popup instance gets a separate view model, so no state is shared between
            // popups.
            BindingContext = new BonusCardPopupViewModel();
        }
    }
}
