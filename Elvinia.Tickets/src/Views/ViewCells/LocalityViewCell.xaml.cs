/*
 * Cell type whose content is created from its paired XAML markup by InitializeComponent.
 */
using Xamarin.Forms;
namespace Elvinia.Tickets.Views.ViewCells {
	public partial class LocalityViewCell : global::Elvinia.Tickets.Views.ViewCells.ExtendedViewCell {
		public LocalityViewCell() {
			InitializeComponent();
		}
	}
}
