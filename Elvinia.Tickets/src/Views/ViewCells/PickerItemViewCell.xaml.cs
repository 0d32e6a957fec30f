/*
 * Code-behind for a compiled XAML list cell whose constructor builds its markup-defined view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickerItemViewCell : ExtendedViewCell
    {
        public PickerItemViewCell()
        {
            // Creates the XAML-declared child elements, so it must run before code touches them.
            InitializeComponent();
        }
    }
}
