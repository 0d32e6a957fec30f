/*
 * Code-behind for a StackLayout whose child views are defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.EventDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventDetailsRatingView : StackLayout
    {
        public EventDetailsRatingView()
        {
            // Builds the XAML-declared children; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
