/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Elvinia.Tickets.Views.Controls;
using BaseTools.XamarinForms.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Bookings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TicketDetailsPage : ContentPage
	{
		public TicketDetailsPage()
		{
			// Builds the controls declared in the page's XAML, so it must run before they are
			// used.
			InitializeComponent();
		}
	}
}
