/*
 * The constructor of this button picker item cell only loads the layout declared in its paired
 * XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Elvinia.Tickets.Views.ViewCells {
    public partial class ButtonPickerItemViewCell : ExtendedViewCell {
        public ButtonPickerItemViewCell() {
            InitializeComponent();
        }
    }
}
