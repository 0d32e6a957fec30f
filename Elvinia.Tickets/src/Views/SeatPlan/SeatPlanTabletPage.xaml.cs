/*
 * Tablet seat plan page that turns on back swipe, sends both back swipes and the hardware back
 * button to the view model, and redraws the seat plan each time it appears.
 */
using BaseTools.XamarinForms.UI.Extensions;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.SeatPlan
{
	public partial class SeatPlanTabletPage : SplitViewPage, IPageBackswipe
	{
		/// <summary>
		/// Yields null before a binding context is set.
		/// </summary>
		private SeatPlanViewModel ViewModel => (SeatPlanViewModel)BindingContext;

		public SeatPlanTabletPage()
		{
			InitializeComponent();
		}

		public bool GetIsBackswipeEnabled()
		{
			return true;
		}

		public void OnBackswipeFinished()
		{
			ViewModel?.HandleBackNavigation();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			SeatPlanContainer?.InvalidateSeatPlan();
		}

		protected override bool OnBackButtonPressed()
		{
			ViewModel?.GoBack(false);
			// Returning true stops the platform's default back navigation.
			return true;
		}
	}
}
