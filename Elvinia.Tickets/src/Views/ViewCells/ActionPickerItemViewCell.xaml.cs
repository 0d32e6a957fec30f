/*
 * Code-behind for a list cell whose layout is defined in XAML and compiled at build time.
 */
using Elvinia.Tickets.Views.ViewCells;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionPickerItemViewCell : ExtendedViewCell
    {
        public ActionPickerItemViewCell()
        {
            // Builds the cell's controls from its XAML markup; without this call the cell shows
            // nothing.
            InitializeComponent();
        }
    }
}
