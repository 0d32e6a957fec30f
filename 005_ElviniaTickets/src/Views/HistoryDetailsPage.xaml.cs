using Elvinia.Tickets.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views
{
    public partial class HistoryDetailsPage : ContentPage
    {
        public HistoryDetailsPage()
        {
            // Builds the layout from XAML; named elements stay null until then.
            InitializeComponent();
        }
    }
}
