/*
 * A StackLayout whose child views come from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.CinemaDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CinemaDetailsInformationView : StackLayout
    {
        public CinemaDetailsInformationView()
        {
            // Creates the XAML-declared children; without this call the layout stays empty.
            InitializeComponent();
        }
    }
}
