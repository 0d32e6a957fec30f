/*
 * Drives a card payment shown in a web view. Init stores the parameters, shows the provider page
 * and starts the order payment timer when a time limit is given. A redirect under the result path
 * runs CheckPayment, which polls the payment status, reads the order status and pushes the success
 * or failed screen. Back, or the end of the payment session timer, leaves through LeavePayment,
 * which cancels a ticket purchase order and unwinds its pages. The _isCheckingPayment flag links
 * these paths: while a check runs, back, the timer and further redirects are ignored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvinia.Tickets.Data;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Extensions.FreshMvvm;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels
{
    /// <summary>
    /// Card payment in a web view on the page the server returned. When the provider redirects to
    /// the app's payment result path, the payment and order status are asked from the server and
    /// the success or failure screen follows.
    /// </summary>
    public class PaymentViewModel : ViewModelBase
    {
        /// <summary>
        /// Seconds between status requests when the parameters give no StatusPingTimeout. With the
        /// 12 default attempts, a success redirect waits at most 11 delays, which is 55 seconds
        /// plus request time, because the first request has no delay.
        /// </summary>
        private const int DefaultStatusPingTimeout = 5;
        private const int DefaultStatusPingRetryCounts = 12;

        private readonly IElviniaApiService ApiService;
        private readonly IBookingsService BookingsService;
        private readonly IOrderService OrderService;
        private readonly IAccountService AccountService;

        private PaymentParameters _parameters;
        private string _paymentPageUrl;
        /// <summary>
        /// Starts true, so the loading state holds until the view first sets it.
        /// </summary>
        private bool _isLoading = true;
        private bool _isRedirected;
        /// <summary>
        /// Set from before the first status request until the result screen has been pushed.
        /// </summary>
        private bool _isCheckingPayment;

        public PaymentViewModel(
            IElviniaApiService apiService,
            IBookingsService bookingsService,
            IOrderService orderService,
            IAccountService accountService)
        {
            ApiService = apiService;
            BookingsService = bookingsService;
            OrderService = orderService;
            AccountService = accountService;

            NavigatedCommand = new ActionCommand<bool>(isRedirected => IsRedirected = isRedirected);
            PaymentSuccessCommand = new ActionCommand<string>(url => CheckPayment(url, true));
            PaymentErrorCommand = new ActionCommand<string>(url => CheckPayment(url, false));
            OpenExternalBrowserCommand = new ActionCommand<string>(OpenExternalBrowser);
            // A load error only shows an alert. The payment stays open and no order is released.
            WebViewLoadingErrorCommand = new ActionCommand<WebNavigationResult>(_ => ShowAlert(StringResources.Common_NetworkError, StringResources.Common_ErrorTitle));
        }

        public ActionCommand<bool> NavigatedCommand { get; }
        public ActionCommand<string> PaymentSuccessCommand { get; }
        public ActionCommand<string> PaymentErrorCommand { get; }
        public ActionCommand<string> OpenExternalBrowserCommand { get; }
        public ActionCommand<WebNavigationResult> WebViewLoadingErrorCommand { get; }

        public string PaymentPageUrl
        {
            get => _paymentPageUrl;
            private set => SetProperty(ref _paymentPageUrl, value);
        }

        /// <summary>
        /// True for buying tickets after seat selection; redemption and bonus card recharge have no
        /// purchase steps before this page.
        /// </summary>
        public bool IsDefaultPaymentFlow => _parameters?.PaymentType == PaymentType.Purchase;

        public IList<string> ExternalBrowserLinks { get; } = new List<string>();

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public bool IsRedirected
        {
            get => _isRedirected;
            set => SetProperty(ref _isRedirected, value);
        }

        /// <summary>
        /// Valid only after Init has set _parameters.
        /// </summary>
        private string OrderId => _parameters.OrderId;

        public override void Init(object initData)
        {
            base.Init(initData);

            // Init data of another type makes this cast throw.
            _parameters = (PaymentParameters)initData;
            // IsDefaultPaymentFlow is computed from _parameters and has no setter, so its change
            // is raised here.
            OnPropertyChanged(nameof(IsDefaultPaymentFlow));
            PaymentPageUrl = _parameters.PaymentPageUrl;

            // With no Restrictions, or a time limit of 0 or less, no payment timer is started.
            var paymentTtl = _parameters.Restrictions?.OrderPaymentTTL ?? 0;
            if (paymentTtl > 0)
            {
                OrderService.StartPaymentTimer(TimeSpan.FromSeconds(paymentTtl));
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Paired with the removal on disappearing, so repeated appearing never adds the
            // handler twice.
            OrderService.TimerEventHandled += OnTimerEventHandled;
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            OrderService.TimerEventHandled -= OnTimerEventHandled;
        }

        public override async void GoBack(bool isModal = false)
        {
            // Back is ignored during a check, so the order can't be cancelled while its outcome is
            // still being read.
            if (_isCheckingPayment)
            {
                return;
            }

            // Leaving a ticket purchase cancels its order, so it is confirmed first.
            if (IsDefaultPaymentFlow && !await ShowConfirm(StringResources.Payment_DoYouReallyWantToCancelYourOrder,
                    null, StringResources.Common_Yes, StringResources.Common_No))
            {
                return;
            }

            // Redemption and bonus card recharge leave without asking.
            LeavePayment();
        }

        private void OnTimerEventHandled(object sender, TimerType e)
        {
            // Other timer types are ignored. During a check, the check's own result decides the
            // next screen.
            if (e == TimerType.PaymentSessionIsOver && !_isCheckingPayment)
            {
                // Open alerts, such as the cancel confirmation, are closed before the page is
                // left.
                DismissAllAlerts();
                LeavePayment();
            }
        }

        private async Task CheckPayment(string url, bool isSuccessRedirect)
        {
            // Both result addresses lie under the app's payment redirect path.
            if (_isCheckingPayment || url?.Contains(Config.HandleRedirectPath) != true)
            {
                return;
            }

            // Set before the first await, so a second redirect that arrives during the requests
            // returns at the check above.
            _isCheckingPayment = true;
            DialogsService.ShowLoading();

            // Both start as Unknown, so an exception in either request leaves the Unknown values
            // to the not-confirmed branch below.
            var paymentStatus = PaymentStatus.Unknown;
            var orderStatus = OrderStatus.Unknown;
            try
            {
                // After the success address the provider may still be processing, so the status is
                // asked again until it is final; after the error address one answer is enough.
                paymentStatus = await GetPaymentStatus(isSuccessRedirect ? _parameters.StatusPingRetryCounts ?? DefaultStatusPingRetryCounts : 1);
                // Asked even when polling ended on Fail or Unknown. A null response counts as
                // Unknown.
                orderStatus = (await ApiService.GetOrderStatus(OrderId))?.StatusExtended ?? OrderStatus.Unknown;
            }
            catch (Exception)
            {
                // The outcome stays unknown and is shown as not confirmed.
            }

            DialogsService.HideLoading();

            // Only Success from both leads to the success screen. For example, payment Success
            // with order Unknown goes to the failed screen as pending.
            if (paymentStatus == PaymentStatus.Success && orderStatus == OrderStatus.Success)
            {
                await CompletePayment();
            }
            else
            {
                // Example: payment Unknown with order Success gives isFailed false, so a purchase
                // order is only forgotten locally and the failed screen shows the pending texts.
                var isFailed = paymentStatus == PaymentStatus.Fail || orderStatus == OrderStatus.OutOfTime || orderStatus == OrderStatus.Error;
                // A payment that may still go through keeps its order; a failed one releases it.
                ReleaseOrder(isFailed);
                await CoreMethods.PushPageModel<OrderFailedViewModel>(new OrderFailedParameters
                {
                    PaymentType = _parameters.PaymentType,
                    OrderStatus = isFailed && orderStatus != OrderStatus.OutOfTime ? OrderStatus.Error : orderStatus,
                });
            }

            // Cleared only after the push, so back presses until then are still ignored.
            _isCheckingPayment = false;
        }

        private async Task<PaymentStatus> GetPaymentStatus(int attempts)
        {
            var timeout = TimeSpan.FromSeconds(_parameters.StatusPingTimeout ?? DefaultStatusPingTimeout);
            var status = PaymentStatus.Unknown;
            // After an error redirect attempts is 1, so no delay happens. Success or Fail ends the
            // loop early. Otherwise the last answer, which may be Unknown, is returned.
            for (var i = 0; i < attempts; i++)
            {
                if (i > 0)
                {
                    await Task.Delay(timeout);
                }

                // An exception here reaches the catch in CheckPayment, which then skips the order
                // status request as well.
                status = (await ApiService.GetPaymentStatus(OrderId))?.PaymentStatus ?? PaymentStatus.Unknown;
                if (status == PaymentStatus.Success || status == PaymentStatus.Fail)
                {
                    break;
                }
            }

            return status;
        }

        private async Task CompletePayment()
        {
            // Timers are stopped and a purchase order's local data is cleared before the booking
            // is read. The order isn't cancelled.
            ReleaseOrder(false);

            var isRecharge = _parameters.PaymentType == PaymentType.RechargeBonusCard;
            Booking booking = null;
            // A bonus card recharge has no booking, so none is requested.
            if (!isRecharge)
            {
                try
                {
                    booking = await BookingsService.GetBookingForOrder(OrderId, AccountService.IsLoggedIn);
                }
                catch (Exception)
                {
                    // The payment is done; without the booking the success screen shows no ticket.
                }

                AnalyticsService.FirebaseAnalytics.LogSuccessfulPaymentEvent(_parameters.PaymentType, _parameters.IsBonusCard, _parameters.TicketsCount);
            }
            else
            {
                AnalyticsService.FirebaseAnalytics.LogSuccessfulRechargeOfBonusCardEvent(_parameters.TotalPrice / 100);
            }

            await CoreMethods.PushPageModel<OrderSuccessViewModel>(new OrderSuccessParameters
            {
                PaymentType = _parameters.PaymentType,
                OrderId = OrderId,
                Booking = booking,
                IsBonusCard = _parameters.IsBonusCard,
                TicketsCount = _parameters.TicketsCount,
                TotalPrice = _parameters.TotalPrice
            });
        }

        /// <summary>
        /// Stops the payment timer. Only a ticket purchase owns the current order: it is cancelled
        /// on request, otherwise just forgotten locally.
        /// </summary>
        private void ReleaseOrder(bool cancel)
        {
            // Runs for every payment type, before the purchase check below.
            OrderService.StopOrderTimers(true);
            if (!IsDefaultPaymentFlow)
            {
                return;
            }

            if (cancel)
            {
                // Only reached for a ticket purchase whose payment failed or was abandoned.
                OrderService.TryCancelCurrentOrder();
            }
            else
            {
                OrderService.ClearCurrentOrderLocalData();
            }
        }

        /// <summary>
        /// A cancelled purchase returns to the session details; the other flows return to the
        /// page that opened the payment.
        /// </summary>
        private void LeavePayment()
        {
            // Cancels only a ticket purchase. For the other flows it just stops the timers.
            ReleaseOrder(true);

            if (IsDefaultPaymentFlow)
            {
                // The same pages that OrderFailedViewModel.GoBack removes for a purchase, so the
                // pop skips checkout, seat plan and ticket choice.
                CoreMethods.RemoveFromNavigation<CheckoutViewModel>();
                CoreMethods.RemoveFromNavigation<SeatPlanViewModel>();
                CoreMethods.RemoveFromNavigation<PurchaseTicketsViewModel>();
                this.ResetPreviousModel();
                CoreMethods.PopPageModel(new ReverseInitNavigationParameters());
            }
            else
            {
                CoreMethods.PopPageModel();
            }
        }

        private async Task OpenExternalBrowser(string url)
        {
            try
            {
                // new Uri throws for a null or malformed address. That exception is caught here as
                // well and shows the same alert.
                await Browser.OpenAsync(new Uri(url));
            }
            catch (Exception)
            {
                await ShowAlert(StringResources.WebPage_CannotLaunchUri);
            }
        }
    }
}
