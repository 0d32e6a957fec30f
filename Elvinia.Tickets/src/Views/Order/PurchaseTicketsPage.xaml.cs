/*
 * Xamarin.Forms content page whose constructor only loads its XAML-declared layout.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Order
{
    public partial class PurchaseTicketsPage : ContentPage
    {
        public PurchaseTicketsPage()
        {
            InitializeComponent ();
        }
    }
}
