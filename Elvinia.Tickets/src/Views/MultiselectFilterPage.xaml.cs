/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views
{
    public partial class MultiselectFilterPage : ContentPage
    {
        public MultiselectFilterPage()
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
