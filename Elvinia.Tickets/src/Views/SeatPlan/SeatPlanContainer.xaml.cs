/*
 * Grid that forwards redraw requests and zoom-button clicks to SeatPlanView, doing nothing while
 * SeatPlanView is null.
 */
using System;
using BaseTools.XamarinForms.UI.Converters;
using Elvinia.Tickets.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.SeatPlan
{
	public partial class SeatPlanContainer : Grid
	{
		public SeatPlanContainer()
		{
			InitializeComponent();
		}

		public void InvalidateSeatPlan()
		{
			SeatPlanView?.InvalidateSurface();
		}

		/// <summary>
		/// Has the event-handler signature, so it can be attached to a button's Clicked event.
		/// </summary>
		internal void ZoomButtonClicked(object sender, EventArgs e)
		{
			SeatPlanView?.ToggleZoom();
		}
	}
}
