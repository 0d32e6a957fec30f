/*
 * Resource dictionary whose XAML entries load only when Initialize calls InitializeComponent, per
 * ILazyInitializedResources.
 */
using Elvinia.Tickets.Extensions.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Styles {
    public partial class Fonts : ResourceDictionary, ILazyInitializedResources {
        public void Initialize () {
            InitializeComponent ();
        }
    }
}
