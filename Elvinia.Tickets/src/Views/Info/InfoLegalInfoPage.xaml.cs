/*
 * A Xamarin.Forms content page with no logic beyond building its declared layout.
 */
using Xamarin.Forms;
namespace Elvinia.Tickets.Views.Info
{
	public partial class InfoLegalInfoPage : ContentPage
	{
		public InfoLegalInfoPage()
		{
			// Creates the page's declared controls; nothing else runs here.
			InitializeComponent();
		}
	}
}
