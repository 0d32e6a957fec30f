/*
 * Resource dictionary of compiled XAML whose entries load only when Initialize is called.
 */
using Elvinia.Tickets.Extensions.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Styles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Colors : ResourceDictionary, ILazyInitializedResources
	{
		public void Initialize()
		{
			// Fills this dictionary with the entries declared in its XAML.
			InitializeComponent();
		}
	}
}
