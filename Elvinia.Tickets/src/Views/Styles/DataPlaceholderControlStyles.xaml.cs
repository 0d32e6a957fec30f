/*
 * Loads the styles declared in this dictionary's XAML markup when Initialize is called, by running
 * the XAML-generated InitializeComponent.
 */
using Elvinia.Tickets.Extensions.Xaml;
using Elvinia.Tickets.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Styles
{
    public partial class DataPlaceholderControlStyles : ResourceDictionary, ILazyInitializedResources
    {
        public void Initialize()
        {
            InitializeComponent();
        }
    }
}
