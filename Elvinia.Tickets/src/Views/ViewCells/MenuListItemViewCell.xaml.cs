/*
 * Code-behind that builds this view cell from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuListItemViewCell : ExtendedViewCell
	{
		public MenuListItemViewCell ()
		{
			// Loads the XAML-declared child views into this cell.
			InitializeComponent ();
		}
	}
}
