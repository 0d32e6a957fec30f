/*
 * Xamarin.Forms page that slides up from the bottom over 300 ms, turns off swipe-back, and sends
 * the hardware back button to its view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.Views.Common;

namespace Elvinia.Tickets.Views.Payment
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderSuccessPage : ContentPage, IPageTransition, IPageBackswipe
	{
		OrderSuccessViewModel ViewModel => (OrderSuccessViewModel)BindingContext;

		public AnimationType Type => AnimationType.SlideFromBottom;
		public double Duration => 300;

		public OrderSuccessPage()
		{
			InitializeComponent();
		}

		public bool GetIsBackswipeEnabled() => false;

		public void OnBackswipeFinished() { }

		protected override bool OnBackButtonPressed()
		{
			ViewModel?.GoBack(false);
			// Returning true marks the press as handled, so the platform does not pop the page
			// itself; if BindingContext is null, back does nothing.
			return true;
		}
	}
}
