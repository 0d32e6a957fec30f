/*
 * Code-behind for a Xamarin.Forms page whose content is defined in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.PersonalData
{
    public partial class ChangePasswordPage : ContentPage
    {
        public ChangePasswordPage()
        {
            // Loads the XAML-declared controls; without this call the page stays empty.
            InitializeComponent();
        }
    }
}
