/*
 * A BoxView whose look comes from its compiled XAML, which the constructor loads.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Controls 
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerticalSeparatorView : BoxView
	{
		public VerticalSeparatorView()
		{
			InitializeComponent();
		}
	}
}
