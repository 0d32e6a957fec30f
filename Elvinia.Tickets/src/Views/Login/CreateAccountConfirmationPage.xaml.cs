/*
 * Page with XAML compiled at build time, showing only its declared layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Login {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateAccountConfirmationPage : ContentPage {
        public CreateAccountConfirmationPage() {
            // Builds the XAML-declared controls; use them only after this call.
            InitializeComponent();
        }
    }
}
