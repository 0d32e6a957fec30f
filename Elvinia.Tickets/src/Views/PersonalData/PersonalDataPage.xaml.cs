/*
 * Xamarin.Forms content page with no logic beyond loading its XAML layout.
 */
namespace Elvinia.Tickets.Views.PersonalData
{
    using Xamarin.Forms;

    public partial class PersonalDataPage : global::Xamarin.Forms.ContentPage
    {
        public PersonalDataPage()
        {
            // Builds the XAML-declared elements; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
