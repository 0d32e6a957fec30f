/*
 * Grid layout whose child views come from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EventPosterItemView : Grid
	{
		public EventPosterItemView()
		{
			// Loads the markup-declared children; without this call the grid stays empty.
			InitializeComponent();
		}
	}
}
