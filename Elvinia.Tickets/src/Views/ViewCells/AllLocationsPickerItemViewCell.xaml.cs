/*
 * Builds this picker item cell by loading the layout declared in its paired XAML markup; the
 * constructor adds nothing else.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Elvinia.Tickets.Views.ViewCells {
    public partial class AllLocationsPickerItemViewCell : ExtendedViewCell {
        public AllLocationsPickerItemViewCell() {
            InitializeComponent();
        }
    }
}
