/*
 * Defines a Xamarin.Forms page whose content is declared in XAML that is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BaseTools.XamarinForms.UI.Extensions;

namespace Elvinia.Tickets.Views.Bookings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyTicketsPage : ContentPage
	{
		public MyTicketsPage()
		{
			// Loads the XAML-declared elements into the page; without this call the page stays
			// empty.
			InitializeComponent();
		}
	}
}
