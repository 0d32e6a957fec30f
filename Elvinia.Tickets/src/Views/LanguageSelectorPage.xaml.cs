/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views
{
	public partial class LanguageSelectorPage : ContentPage
	{
		public LanguageSelectorPage()
		{
			// Builds the XAML layout; named controls stay null until this runs.
			InitializeComponent ();
		}
	}
}
