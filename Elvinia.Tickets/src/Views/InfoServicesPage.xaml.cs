/*
 * Xamarin.Forms content page whose layout is built from its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views
{
    public partial class InfoServicesPage : global::Xamarin.Forms.ContentPage
    {
        public InfoServicesPage()
        {
            // Loads the XAML layout; named controls stay unset until this runs.
            InitializeComponent();
        }
    }
}
