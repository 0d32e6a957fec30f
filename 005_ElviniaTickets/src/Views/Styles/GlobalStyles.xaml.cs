using Elvinia.Tickets.Extensions.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Styles
{
    [XamlFilePath("Views/Styles/GlobalStyles.xaml")]
    public partial class GlobalStyles : ResourceDictionary, ILazyInitializedResources
    {
        public void Initialize()
        {
            // Parses the linked XAML file and adds its styles to this dictionary.
            InitializeComponent();
        }
    }
}
