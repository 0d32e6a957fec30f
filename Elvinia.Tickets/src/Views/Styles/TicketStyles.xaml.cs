/*
 * Exposes a XAML resource dictionary whose entries are loaded on demand through Initialize.
 */
using Elvinia.Tickets.Converters;
using Elvinia.Tickets.Extensions.Xaml;
using BaseTools.XamarinForms.UI.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Styles
{
    public partial class TicketStyles : ResourceDictionary, ILazyInitializedResources
    {
        /// <summary>
        /// Fills this dictionary from its XAML markup only when a caller invokes Initialize.
        /// </summary>
        public void Initialize() => InitializeComponent();
    }
}
