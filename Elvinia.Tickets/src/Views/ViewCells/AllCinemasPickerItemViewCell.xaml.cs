/*
 * Code-behind for a view cell whose layout InitializeComponent loads from XAML.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.ViewCells
{
	public partial class AllCinemasPickerItemViewCell : ExtendedViewCell
    {
        public AllCinemasPickerItemViewCell()
        {
            InitializeComponent();
        }
    }
}
