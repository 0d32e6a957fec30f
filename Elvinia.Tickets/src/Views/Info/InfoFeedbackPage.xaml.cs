using Elvinia.Tickets.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Info
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoFeedbackPage : ContentPage
    {
        public InfoFeedbackPage()
        {
            InitializeComponent();
            
            // LinkSpan exists only after InitializeComponent, so this must follow it.
            LinkHelper.SetLinkAnimation(LinkSpan, LinkHelper.DefaultAnimation);
        }
    }
}
