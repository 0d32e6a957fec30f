/*
 * Xamarin.Forms page code-behind whose constructor only builds the XAML-declared content through
 * InitializeComponent.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.PersonalData
{
    public partial class PersonalDataTabletPage : ContentPage
    {
        public PersonalDataTabletPage()
        {
            InitializeComponent();
        }
    }
}
