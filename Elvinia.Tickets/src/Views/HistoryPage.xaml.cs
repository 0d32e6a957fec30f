/*
 * Xamarin.Forms page with no logic beyond loading its XAML layout.
 */
using FreshMvvm;
using Xamarin.Forms;
namespace Elvinia.Tickets.Views
{
    public partial class HistoryPage : ContentPage
    {
        public HistoryPage()
        {
            // Creates the controls declared in the markup.
            InitializeComponent();
        }
    }
}
