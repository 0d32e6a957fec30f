/*
 * A popup page built from compiled XAML that gives callers read-only access to its named frame
 * through PopupView.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Controls 
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextPopup : PopupPage
	{
		public Frame PopupView
		{
			get => FrameView;
		}

		public TextPopup ()
		{
			InitializeComponent ();
		}
	}
}
