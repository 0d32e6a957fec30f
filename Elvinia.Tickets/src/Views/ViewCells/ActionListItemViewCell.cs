/*
 * Its constructor only loads its compiled XAML layout, adding no behavior to ExtendedViewCell.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.ViewCells {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActionListItemViewCell : ExtendedViewCell
    {
        public ActionListItemViewCell()
		{
			InitializeComponent();
		}
	}
}
