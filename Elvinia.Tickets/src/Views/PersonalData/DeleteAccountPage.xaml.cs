/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BaseTools.XamarinForms.UI.Extensions;

using Elvinia.Tickets.Extensions.Xaml;


namespace Elvinia.Tickets.Views.PersonalData
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAccountPage : ContentPage
    {
        public DeleteAccountPage()
        {
            // Loads the XAML-defined controls, so named elements are null until this runs.
            InitializeComponent();
        }
    }
}
