/*
 * Drives seat selection for one session. A seat tap sends the seat to the API under a lazily
 * created order, and the response replaces the shown plan, the ticket groups, the row and seat
 * text, and the total. The first successful selection starts the order timers. Timer events,
 * arriving directly while the page is visible or through ReverseInit from the seat details page,
 * either reload the plan or leave for session details. Leaving, a forced refresh and an empty
 * selection all cancel the order and stop the timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Models.Requests;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Extensions;
using Elvinia.Tickets.Extensions.FreshMvvm;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.Views.Helpers;

namespace Elvinia.Tickets.ViewModels
{
    public class SeatPlanViewModel : ItemViewModel<SeatPlan>
    {
        private readonly IElviniaDataService DataService;
        private readonly IElviniaApiService ApiService;
        private readonly IOrderService OrderService;

        private string _selectedRow;
        private string _selectedSeats;
        private List<TicketGroup> _ticketGroupsCollection;
        private int _totalPrice;
        private bool _isZoomed;
        private bool _isBottomMenuExpanded;

        /// <summary>
        /// Cached on the first non-empty fetch and handed to the seat details page; null until
        /// PerformRequest has run.
        /// </summary>
        private List<CinemaAreaCategory> _cinemaAreaCategories = null;
        private List<SeatIcon> _seatIcons = null;

        /// <summary>
        /// True once an order exists for the current selection; cleared by ResetData so the next
        /// tap creates a new order.
        /// </summary>
        private bool _isOrderInit = false;
        /// <summary>
        /// Guards against starting the order timers twice and lets StopSelectionTimers skip the
        /// call when nothing runs.
        /// </summary>
        private bool _isTimerStarted = false;

        public SeatPlanViewModel(IElviniaDataService dataService, IElviniaApiService apiService, IOrderService orderService, ISnackbarService snackbarService) : base(snackbarService)
        {
            DataService = dataService;
            ApiService = apiService;
            OrderService = orderService;

            // Seat taps and the details page are blocked while busy; checkout also needs at least
            // one ticket group, and UpdateBusyState re-queries it.
            SeatsSelectCommand = new ActionCommand<Seat>(SeatsSelect, _ => !IsBusy);
            ShowSeatsDetailsCommand = new ActionCommand(ShowSeatsDetails, () => !IsBusy);
            ShowCheckoutCommand = new ActionCommand(ShowCheckout, () => !IsBusy && IsSeatsSelected);
        }

        public event EventHandler SeatsReset;

        public ActionCommand<Seat> SeatsSelectCommand { get; }
        public ActionCommand ShowSeatsDetailsCommand { get; }
        public ActionCommand ShowCheckoutCommand { get; }

        public string SelectedRow { get => _selectedRow; set => SetProperty(ref _selectedRow, value); }
        public string SelectedSeats { get => _selectedSeats; set => SetProperty(ref _selectedSeats, value); }
        public bool IsZoomed { get => _isZoomed; set => SetProperty(ref _isZoomed, value); }
        public bool IsBottomMenuExpanded { get => _isBottomMenuExpanded; set => SetProperty(ref _isBottomMenuExpanded, value); }

        public List<SeatIcon> SeatIcons
        {
            get => _seatIcons;
            set
            {
                // The icon resource properties read SeatIcons, so they are re-announced only when
                // the list actually changes.
                if (SetProperty(ref _seatIcons, value))
                {
                    OnPropertyChanged(nameof(OccupiedSeatIconResource));
                    OnPropertyChanged(nameof(ChoosenSeatIconResource));
                }
            }
        }
        public List<TicketGroup> TicketGroupsCollection
        {
            get => _ticketGroupsCollection;
            set
            {
                if (SetProperty(ref _ticketGroupsCollection, value))
                {
                    OnPropertyChanged(nameof(IsSeatsSelected));
                }
            }
        }
        /// <summary>
        /// The bonus check depends on the price, so it is re-raised with it.
        /// </summary>
        public int TotalPrice { get => _totalPrice; set { if(SetProperty(ref _totalPrice, value)) { OnPropertyChanged(nameof(HasEnoughBonusBalance)); } } }
        public string OccupiedSeatIconResource => TryGetIconResource(1);
        public string ChoosenSeatIconResource => TryGetIconResource(2);
        public int TotalSeatsCount => SessionOrderParameters.AdultSeatsCount + SessionOrderParameters.ChildSeatsCount;
        public bool IsBonusCardUsed => SessionOrderParameters.IsBonusCardUsed;
        public decimal BonusCardBalance => (decimal)(BonusBalance?.CardBalance ?? 0);
        /// <summary>
        /// TotalPrice is in cents and the balance in whole units: a balance of 12.50 against 1300
        /// cents gives 12.50 - 13.00 = -0.50, so false. A missing balance counts as 0.
        /// </summary>
        public bool HasEnoughBonusBalance => BonusCardBalance - ((decimal)TotalPrice / 100) >= 0;
        public bool IsSeatsSelected => TicketGroupsCollection?.Any() == true;

        /// <summary>
        /// Set only by Init; if Init received another type this is null, and every accessor below
        /// it throws.
        /// </summary>
        private SessionOrderParameters SessionOrderParameters { get; set; }
        private SessionDetails SessionDetails => SessionOrderParameters.SessionDetails;
        private Session Session => SessionDetails.Session;
        private Restrictions Restrictions => SessionDetails.Restrictions;
        private BonusBalance BonusBalance => SessionDetails.UserBalance;
        private string CinemaId => Session.CinemaId;
        private string SessionId => Session.SessionId;

        public override void Init(object initData)
        {
            // Assigned before base.Init so the session data is in place by the time the base logic
            // runs.
            SessionOrderParameters = initData as SessionOrderParameters;

            base.Init(initData);
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            // The seat details page pops with the TimerType it received, because this page is not
            // subscribed to timer events while covered.
            if (returnedData is TimerType)
            {
                var timerType = (TimerType)returnedData;
                HandleTimerEvent(timerType);
            }
        }

        public override async Task<SeatPlan> PerformRequest(RequestSettings request)
        {
            if (request.IsRefreshForced)
            {
                // A forced refresh drops the current selection and cancels its order before the
                // plan is fetched again.
                await ResetData();
            }

            // Categories and the plan load concurrently; the second await only reads the result of
            // the already finished task.
            var categoriesTask = UpdateAreaCategories();
            var seatPlanTask = DataService.GetSeatPlan(CinemaId, SessionId);

            await Task.WhenAll(categoriesTask, seatPlanTask);
            var seatPlan = await seatPlanTask;

            // Only icons with a non-empty URL are downloaded, and their content is preloaded into
            // the SVG cache before SeatIcons is set and its change notifications go out.
            var iconsSource = seatPlan.Icons.Select(it => it.ImageUrl).Where(it => !string.IsNullOrEmpty(it)).ToList();
            var iconsContent = await DataService.GetSeatPlanImages(iconsSource);
            SKResourcesCache.Instance.PreloadSvgImages(iconsContent);

            SeatIcons = seatPlan.Icons;

            return seatPlan;
        }

        protected override void UpdateBusyState(bool isBusy)
        {
            base.UpdateBusyState(isBusy);

            // The checkout command's can-execute depends on IsBusy, so it is re-evaluated on every
            // busy change, including the one at the end of SeatsSelect after the tickets are
            // updated.
            ShowCheckoutCommand.NotifyCanExecuteChanged();
        }

        public override void GoBack(bool isModal = false)
        {
            // isModal is ignored; every back action goes through GoBackInternal so the timers stop
            // and the order is cancelled.
            GoBackInternal();
        }

        public override void HandleBackNavigation()
        {
            StopSelectionTimers();
            OrderService.TryCancelCurrentOrder();
        }

        private void GoBackInternal(bool refreshData = false)
        {
            HandleBackNavigation();

            // The parameter object is sent back only when the previous page should refresh;
            // otherwise null is returned.
            CoreMethods.PopPageModel(refreshData ? new ReverseInitNavigationParameters() : null);
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Subscribed only while the page is visible, which matches the unsubscribe in
            // ViewIsDisappearing.
            OrderService.TimerEventHandled += OnTimerEventHandled;
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            OrderService.TimerEventHandled -= OnTimerEventHandled;
        }

        private async Task UpdateAreaCategories()
        {
            // A null or empty list is fetched again, so an empty server answer is retried on the
            // next load.
            if (_cinemaAreaCategories != null && _cinemaAreaCategories.Count > 0)
            {
                return;
            }

            _cinemaAreaCategories = await DataService.GetAreaCategories(CinemaId, SessionId);
        }

        private async Task SeatsSelect(Seat seat)
        {
            // Checked before the busy guard, so a tap after the booking window has closed always
            // leads back to session details.
            if (!SessionHelper.CanBookSeats(Session))
            {
                await ShowAlert(StringResources.PurchaseTimer_YouCannotBuyTicketsOnline);
                GoBackToSessionDetails();
                return;
            }

            if (IsBusy)
            {
                return;
            }

            UpdateBusyState(true);
            UserDialogs.Instance.ShowLoading(string.Empty, MaskType.Black);

            string errorMessage = null;

            try
            {
                if (!_isOrderInit)
                {
                    // The order is created on the first tap, not when the page opens, so just
                    // viewing the plan reserves nothing.
                    await OrderService.CreateNewOrder(CinemaId, true);
                    _isOrderInit = true;
                }

                // Each call sends only the tapped seat together with the adult and child counts
                // and the bonus flag from the order parameters.
                var requestData = new OrderTicketsRequestData
                {
                    IsBonusCard = SessionOrderParameters.IsBonusCardUsed,
                    NumberOfSeats = SessionOrderParameters.AdultSeatsCount,
                    NumberOfChildSeats = SessionOrderParameters.ChildSeatsCount,
                    Seats = new List<SeatPosition> { seat.Position }
                };

                var orderId = OrderService.CurrentOrderId;
                var response = await ApiService.SelectSeats(orderId, SessionId, requestData);

                var seatPlan = response.SeatPlan;
                var order = response.Order;
                var tickets = order?.Tickets;
                errorMessage = response.ErrorMessage;

                // A server error message leaves the current selection as it is; the loading
                // overlay is hidden before the alert and the busy state is cleared before
                // returning.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    UserDialogs.Instance.HideLoading();
                    await ShowAlert(errorMessage, StringResources.Common_ErrorTitle);

                    UpdateBusyState(false);
                    return;
                }

                if (seatPlan != null)
                {
                    // The plan returned with the selection replaces the loaded result, so seat
                    // states refresh without a new request.
                    DataStatus.SetResult(seatPlan);
                }

                if (tickets != null && tickets.Count > 0)
                {
                    var ticketsInfo = order?.TicketsInfo;
                    SelectedRow = ticketsInfo?.Row;
                    SelectedSeats = ticketsInfo?.Columns;

                    // Tickets are grouped by ticket type code: two adult tickets and one child
                    // ticket give two groups, one with two tickets and one with one.
                    TicketGroupsCollection = tickets
                        .GroupBy(it => it.TicketDetails.TicketTypeCode)
                        .Select(it => new TicketGroup(it.ToList(), CurrencyFormatter.Instance.FormatPriceInCents))
                        .ToList();

                    TotalPrice = order.PriceInCents;

                    if (!_isTimerStarted)
                    {
                        // Both timers start once per order: the order lifetime from
                        // Restrictions.OrderTTL in seconds, and the time left to book this
                        // session.
                        var ttl = TimeSpan.FromSeconds(Restrictions.OrderTTL);
                        var timeRemainingToBookSession = SessionHelper.GetTimeRemainingToBookSession(Session);

                        OrderService.StartSeatSelectionTimers(ttl, timeRemainingToBookSession);
                        _isTimerStarted = true;
                    }
                }
                else
                {
                    // A response without tickets clears the selection, stops the timers and
                    // cancels the order.
                    await ResetData();
                }
            }
            catch (ApiException ex) when (ex?.ApiError is ApiError apiErr && apiErr.ErrorType == ErrorType.OPERATIONAL && apiErr.ErrorCode == ErrorCode.TIME_IS_OVER)
            {
                // An expired selection reported by the API is handled like the SelectionIsOver
                // timer: alert, then reload the plan.
                UserDialogs.Instance.HideLoading();

                await ShowAlert(StringResources.PurchaseTimer_SelectionIsOver, StringResources.PurchaseTimer_Timer);
                ResetSeatPlan();
            }
            catch (ApiException ex)
            {
                // Other API errors are shown as an alert by the base handler, and the code below
                // then clears the overlay and the busy state.
                HandleApiException(ex, ErrorViewType.Alert);
            }

            UserDialogs.Instance.HideLoading();

            if (!string.IsNullOrEmpty(errorMessage))
            {
                await ShowAlert(errorMessage, StringResources.Common_ErrorTitle);
            }

            UpdateBusyState(false);
        }

        private async Task ShowSeatsDetails()
        {
            // Passes the cached categories, which are null if the plan has not loaded yet.
            await CoreMethods.PushPageModel<SeatsDetailsViewModel>(_cinemaAreaCategories);
        }

        private async Task ShowCheckout()
        {
            // The checkout page receives a snapshot of the current selection and price in cents.
            var parameters = new CheckoutParameters
            {
                SessionDetails = SessionDetails,
                RowName = SelectedRow,
                SeatsRange = SelectedSeats,
                SeatsCount = TotalSeatsCount,
                IsBonusCardUsed = IsBonusCardUsed,
                TicketGroupsCollection = TicketGroupsCollection,
                TotalPrice = TotalPrice
            };

            await CoreMethods.PushPageModel<CheckoutViewModel>(parameters);
        }

        private async Task ResetData()
        {
            // Raised first so the view can clear its own seat selection before the bound values
            // are emptied.
            SeatsReset?.Invoke(this, EventArgs.Empty);

            SelectedRow = string.Empty;
            SelectedSeats = string.Empty;
            TicketGroupsCollection = null;
            TotalPrice = 0;

            StopSelectionTimers();
            _isOrderInit = false;
            await OrderService.TryCancelCurrentOrder();
        }

        private void StopSelectionTimers()
        {
            // Only calls the order service when this page started the timers.
            if (_isTimerStarted)
            {
                OrderService.StopOrderTimers();
                _isTimerStarted = false;
            }
        }

        private void OnTimerEventHandled(object sender, TimerType e)
        {
            HandleTimerEvent(e);
        }

        private void HandleTimerEvent(TimerType e)
        {
            switch (e)
            {
                // An expired selection clears open alerts and reloads a fresh plan; the
                // booking-window events leave for session details. Other timer types are ignored.
                case TimerType.SelectionIsOver:
                    DismissAllAlerts();
                    ResetSeatPlan();
                    break;
                case TimerType.TimeRemainingToBookSessionOverOnWarning:
                case TimerType.TimeRemainingToBookSessionOverOnError:
                    DismissAllAlerts();
                    GoBackToSessionDetails();
                    break;
            }
        }

        private void GoBackToSessionDetails()
        {
            // The purchase tickets page is taken out of the stack so the pop lands on the page
            // beneath it, which is asked to refresh.
            CoreMethods.RemoveFromNavigation<PurchaseTicketsViewModel>();
            this.ResetPreviousModel();
            GoBackInternal(true);
        }

        private async void ResetSeatPlan()
        {
            // Clears the loaded state, loads immediately with no delay, then resets the zoom for
            // the new plan.
            Reset();
            await LoadData(TimeSpan.Zero, true);
            IsZoomed = false;
        }

        private string TryGetIconResource(int iconId)
        {
            // Returns null when the icons are not loaded or no icon has this id.
            return SeatIcons?.FirstOrDefault(it => it.Id == iconId)?.ImageUrl;
        }
    }
}
