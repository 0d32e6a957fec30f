/*
 * Code-behind for a Xamarin.Forms page with no logic beyond loading its XAML-compiled layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.BonusCard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BonusCardPage : ContentPage
    {
        public BonusCardPage()
        {
            // Builds the XAML-declared controls; it must run before any of them is used.
            InitializeComponent();
        }
    }
}
