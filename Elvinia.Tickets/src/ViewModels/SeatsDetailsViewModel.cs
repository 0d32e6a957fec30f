/*
 * Lists the seat area categories of a session and reacts to order timer events while visible. Init
 * flattens the per-cinema category lists, and timer events either return to the seat plan page or
 * leave the whole purchase flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Extensions.FreshMvvm;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels
{
	public class SeatsDetailsViewModel : ViewModelBase
	{
		private readonly IOrderService OrderService;

		private List<AreaCategoryItemViewModel> _areaCategoriesCollection;

		public SeatsDetailsViewModel(IOrderService orderService)
		{
			OrderService = orderService;
		}

		public override void Init(object initData)
		{
			base.Init(initData);

			if (initData is List<CinemaAreaCategory> areaCategories)
			{
				// Categories without a display name are dropped after flattening all cinema lists.
				AreaCategoriesCollection = areaCategories
					.SelectMany(it => it.AreaCategories)
					.Where(it => !string.IsNullOrEmpty(it.DisplayName))
					.Select(it => new AreaCategoryItemViewModel(it))
					.ToList();
			}
		}

		public List<AreaCategoryItemViewModel> AreaCategoriesCollection { get => _areaCategoriesCollection; set => SetProperty(ref _areaCategoriesCollection, value); }

		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);

			OrderService.TimerEventHandled += OnTimerEventHandled;
		}

		protected override void ViewIsDisappearing(object sender, EventArgs e)
		{
			base.ViewIsDisappearing(sender, e);

			OrderService.TimerEventHandled -= OnTimerEventHandled;
		}

		private void OnTimerEventHandled(object sender, TimerType e)
		{
			switch (e)
			{
				case TimerType.SelectionIsOver:
					// Returns the timer type so the seat plan page handles the expiry in
					// ReverseInit, since it is not subscribed while covered.
					CoreMethods.PopPageModel(e);
					break;
				case TimerType.TimeRemainingToBookSessionOverOnWarning:
				case TimerType.TimeRemainingToBookSessionOverOnError:
					GoBackToSessionDetails();
					break;
			}
		}

		private void GoBackToSessionDetails()
		{
			// The seat plan page cannot stop its timers or cancel its order because it is removed
			// from the stack here, so this page does it.
			OrderService.StopOrderTimers();
			OrderService.TryCancelCurrentOrder();

			CoreMethods.RemoveFromNavigation<SeatPlanViewModel>();
			CoreMethods.RemoveFromNavigation<PurchaseTicketsViewModel>();
			this.ResetPreviousModel();

			// Removing both purchase pages first makes this pop return straight to the page under
			// them, with a refresh request.
			CoreMethods?.PopPageModel(new ReverseInitNavigationParameters());
		}
	}
}
