/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.SeatPlan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SeatsDetailsPage : ContentPage
    {
        public SeatsDetailsPage()
        {
            // Builds the XAML-defined controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
