/*
 * Code-behind for a Xamarin.Forms page whose content comes from its XAML.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Login
{
    public partial class CreateAccountInfoServicesPage : ContentPage
    {
        public CreateAccountInfoServicesPage()
        {
            // Builds the XAML-declared layout; without it the page is empty.
            InitializeComponent();
        }
    }
}
