using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Bookings
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SharingTemplateControl : Grid
    {
    }
}
