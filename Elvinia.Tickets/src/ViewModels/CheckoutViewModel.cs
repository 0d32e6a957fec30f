/*
 * Runs the final checkout screen for a set of chosen seats, starting either from a new order
 * passed as CheckoutParameters or from an existing reservation passed as a Booking. Init fills the
 * order fields from whichever it receives. The buy and reserve commands then pick one of five API
 * calls, depending on whether the order is new or a redemption and whether the bonus card pays.
 * Calls returning a Booking go straight to the success page, while credit-card calls return
 * payment-page data and open the payment page. While these calls run, order-timer handling is
 * switched off and any timer event raised meanwhile is stored, so it can be replayed if the call
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Extensions.FreshMvvm;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using FreshMvvm;

namespace Elvinia.Tickets.ViewModels
{
    public class CheckoutViewModel : ItemViewModel<SessionDetails>
    {
        private readonly IElviniaDataService DataService;
        private readonly IElviniaApiService ApiService;
        private readonly IAccountService AccountService;
        private readonly IBookingsService BookingsService;
        private readonly IOrderService OrderService;
        private readonly IDocumentService DocumentService;
        private readonly ISnackbarService SnackbarService;

        /// <summary>
        /// Backing field for IsBonusCardUsed; it chooses between bonus and regular reservation
        /// limits and between bonus-card and credit-card payment.
        /// </summary>
        private bool _isBonusCardUsed;
        /// <summary>
        /// Cached legal documents, fetched once on the first document tap and reused on later taps
        /// while non-empty.
        /// </summary>
        private List<Document> _legalInfoDocumentsCollection;
        /// <summary>
        /// Last timer event reported as unhandled while a payment call was running; null means none
        /// is pending. It is cleared before each call and replayed by HandlePaymentException.
        /// </summary>
        private TimerType? _lastUnhandledTimerEvent;

        public CheckoutViewModel(
            IElviniaDataService dataService,
            IElviniaApiService apiService,
            IAccountService accountService,
            IBookingsService bookingsService,
            IOrderService orderService,
            IDocumentService documentService,
            ISnackbarService snackbarService) : base(snackbarService)
        {
            DataService = dataService;
            ApiService = apiService;
            AccountService = accountService;
            BookingsService = bookingsService;
            OrderService = orderService;
            DocumentService = documentService;
            SnackbarService = snackbarService;

            // Only the terms of use are listed. Toggling its checkbox re-evaluates BuyCommand,
            // because the buy button depends on IsTermsAndPoliciesConfirmed.
            var documentTappedCommand = new ActionCommand<DocumentType>(ShowLegalInfoDocument);
            LegalDocumentsCollection = new List<LegalDocumentViewModel>
            {
                new LegalDocumentViewModel(
                    StringResources.TermsOfUse,
                    DocumentType.TermsOfUse,
                    documentTappedCommand,
                    onIsCheckedChanged: () => BuyCommand.NotifyCanExecuteChanged())
            };

            // Both commands are disabled while busy. Reserve and InitPurchase still re-check
            // IsBusy themselves, because ReverseInit calls InitPurchase directly, bypassing the
            // command.
            ReserveCommand = new ActionCommand(Reserve, () => !IsBusy);
            BuyCommand = new ActionCommand(InitPurchase, () => !IsBusy && IsTermsAndPoliciesConfirmed);
        }

        public ActionCommand ReserveCommand { get; }
        public ActionCommand BuyCommand { get; }
        public ActionCommand FinishCommand { get; }

        // Common

        private string Email { get; set; }
        private string OrderId { get; set; }
        private string BookingId { get; set; }
        private string SessionId { get; set; }

        /// <summary>
        /// Falls back to the enum default when no session is loaded, so CanReserve is false unless
        /// that default is BuyOrReserve.
        /// </summary>
        private ShoppingType ShoppingType => Session?.ShoppingType ?? default(ShoppingType);

        private Session Session => Data?.Session;
        private ScheduledMovie Movie => Data?.ScheduledFilm;
        private Restrictions Restrictions => Data?.Restrictions;

        private TicketsRestrictions OriginalRestrictions => Restrictions?.OriginalRestrictions;

        /// <summary>
        /// Current limit on tickets that may be reserved, taken from the bonus or regular field
        /// depending on the card choice; 0 when no restrictions are loaded, which blocks any
        /// reservation of one or more seats.
        /// </summary>
        private int TicketsReservationLimit
        {
            get
            {
                return IsBonusCardUsed
                    ? Restrictions?.MaxReservedBonusTickets ?? 0
                    : Restrictions?.MaxReservedTickets ?? 0;
            }
        }

        /// <summary>
        /// The original, unreduced limit, shown next to the current one in the limitation alert; it
        /// is not used for the check itself.
        /// </summary>
        private int MaxTicketsReservationLimit
        {
            get
            {
                return IsBonusCardUsed
                    ? OriginalRestrictions?.MaxReservedBonusTickets ?? 0
                    : OriginalRestrictions?.MaxReservedTickets ?? 0;
            }
        }

        /// <summary>
        /// Logged-in users skip the checkbox requirement. Guests must tick every listed document
        /// before Buy is enabled.
        /// </summary>
        private bool IsTermsAndPoliciesConfirmed
        {
            get
            {
                return IsLoggedIn ||
                       LegalDocumentsCollection?.All(it => it.IsChecked) == true;
            }
        }

        public bool IsLoggedIn => AccountService.IsLoggedIn;
        /// <summary>
        /// Reservation is offered only for a new order (default flow) in a buy-or-reserve session
        /// with a signed-in user. A booking being redeemed never has IsDefaultPaymentFlow set, so
        /// it can only be bought.
        /// </summary>
        public bool CanReserve => ShoppingType == ShoppingType.BuyOrReserve && IsLoggedIn && IsDefaultPaymentFlow;
        public bool CanBuy => true;
        public bool CanBuyOnly => !CanReserve;

        //Movie

        public string MovieTitle => Movie?.Title;

        public string PosterUrl => Movie?.Film?.PosterImage;

        // Session

        public string CinemaName => Session?.CinemaName;

        public string HallName => Session?.ScreenName;

        public HallFormattedName Hall => new HallFormattedName(HallName);

        public string MovieDateTime
        {
            get
            {
                var showTime = Session?.ShowTime ?? default(DateTimeOffset);
                // With no session the default DateTimeOffset is formatted rather than failing on
                // null.
                return $"{showTime.ToDateString()} {showTime.DateTime.ToShortTimeString()}, {HallName}";
            }
        }

        /// <summary>
        /// Each session holds nested groups of technologies; they are flattened into one
        /// comma-separated list.
        /// </summary>
        public string Technologies => Session?.Technologies?.SelectMany(i => i).ToCommaString();

        public string AgeRating => Movie?.AgeRatingDescription;

        public bool IsAgeRatingImageVisible => false;

        public decimal BonusCardBalance => (decimal?) Data?.UserBalance?.CardBalance ?? 0;

        /// <summary>
        /// TotalPrice is in cents and the balance in whole currency units, hence the division.
        /// Example: TotalPrice 1250 is 12.50; with a balance of 12.00 the result is -0.50, so this
        /// is false.
        /// </summary>
        public bool HasEnoughBonusBalance => (BonusCardBalance - TotalPrice / 100M) >= 0M;

        // Passed Data

        public string RowName { get; private set; }

        public string SeatsRange { get; private set; }

        public int SeatsCount { get; private set; }

        public List<TicketGroup> TicketGroupsCollection { get; private set; }

        public int TotalPrice { get; private set; }

        public bool IsDefaultPaymentFlow { get; private set; }

        public bool IsBonusCardUsed
        {
            get => _isBonusCardUsed;
            set
            {
                // The extra notifications fire only when the value actually changes.
                if (SetProperty(ref _isBonusCardUsed, value))
                {
                    OnPropertyChanged(nameof(CanReserve));
                    OnPropertyChanged(nameof(CanBuyOnly));
                }
            }
        }

        public List<LegalDocumentViewModel> LegalDocumentsCollection { get; }

        public bool IsPaymentStarted { get; set; }

        /// <summary>
        /// A CheckoutParameters start already carries the session details, so automatic initial
        /// loading and refresh are turned off. A Booking start leaves loading on, and
        /// PerformRequest fetches the session by the booking's SessionId.
        /// </summary>
        public override void Init(object initData)
        {
            switch (initData)
            {
                case CheckoutParameters checkoutParameters:
                    Settings.AutoLoading.CanLoadInitially = false;
                    Settings.AutoLoading.CanAutoRefresh = false;
                    InitCheckout(checkoutParameters);
                    break;
                case Booking booking:
                    InitCheckout(booking);
                    break;
            }

            base.Init(initData);
        }

        /// <summary>
        /// A string coming back from a pushed page is taken as the guest's email, and the purchase
        /// is retried with it. This is the second half of the email prompt in InitPurchase.
        /// </summary>
        public override async void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            if (returnedData is string email)
            {
                Email = email;
                await InitPurchase();
            }
        }

        /// <summary>
        /// Used only by the base loading logic. SessionId is set only by the Booking start; the
        /// CheckoutParameters start supplies data directly.
        /// </summary>
        public override Task<SessionDetails> PerformRequest(RequestSettings request)
        {
            return AccountService.GetSession(SessionId);
        }

        protected override void OnDataChanged()
        {
            base.OnDataChanged();

            OnPropertyChanged(nameof(MovieTitle));
            OnPropertyChanged(nameof(PosterUrl));
            OnPropertyChanged(nameof(CinemaName));
            OnPropertyChanged(nameof(HallName));
            OnPropertyChanged(nameof(Hall));
            OnPropertyChanged(nameof(MovieDateTime));
            OnPropertyChanged(nameof(Technologies));
            OnPropertyChanged(nameof(AgeRating));
            OnPropertyChanged(nameof(IsAgeRatingImageVisible));
            OnPropertyChanged(nameof(BonusCardBalance));
            OnPropertyChanged("BonusCardType");
            OnPropertyChanged(nameof(HasEnoughBonusBalance));
            OnPropertyChanged(nameof(CanReserve));
            OnPropertyChanged(nameof(CanBuyOnly));
        }

        /// <summary>
        /// Timer handlers are attached only while the page is visible and detached on disappearing.
        /// This keeps the pair balanced, so repeated appearances do not stack duplicate handlers.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            OrderService.TimerEventHandled += OnTimerEventHandled;
            OrderService.UnhandledTimerEvent += OnUnhandledTimerEvent;
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            OrderService.TimerEventHandled -= OnTimerEventHandled;
            OrderService.UnhandledTimerEvent -= OnUnhandledTimerEvent;
        }

        /// <summary>
        /// Once the payment page has been opened, leaving needs confirmation, and confirming
        /// cancels the order. Before that, back just pops this page and keeps the order.
        /// </summary>
        public override async void GoBack(bool isModal = false)
        {
            if (IsPaymentStarted)
            {
                var result = await ShowConfirm(StringResources.Payment_DoYouReallyWantToCancelYourOrder,
                    null, StringResources.Common_Yes, StringResources.Common_No, false);

                if (result)
                {
                    GoBackToSessionDetails();
                }
            }
            else
            {
                CoreMethods?.PopPageModel();
            }
        }

        // Init

        private void InitCheckout(CheckoutParameters checkoutParameters)
        {
            // Hands the already loaded session details to the base data status instead of
            // requesting them. This is why auto-loading is disabled in Init.
            DataStatus.SetResult(checkoutParameters.SessionDetails);

            // New orders take their id from the order service's current order rather than from the
            // parameters.
            OrderId = OrderService.CurrentOrderId;
            RowName = checkoutParameters.RowName;
            SeatsRange = checkoutParameters.SeatsRange;
            SeatsCount = checkoutParameters.SeatsCount;
            TicketGroupsCollection = checkoutParameters.TicketGroupsCollection;
            TotalPrice = checkoutParameters.TotalPrice;
            IsBonusCardUsed = checkoutParameters.IsBonusCardUsed;
            // Marks the new-order route. It selects PayWithBonusCard or StartPayment by OrderId in
            // InitPurchase and allows CanReserve.
            IsDefaultPaymentFlow = true;
        }

        /// <summary>
        /// Redemption start for an existing booking: ids come from the booking and
        /// IsDefaultPaymentFlow stays false. Payment therefore goes through the BookingId-based
        /// redemption calls.
        /// </summary>
        private void InitCheckout(Booking booking)
        {
            var tickets = booking.Tickets;
            var paymentInfo = booking.TicketsInfo;

            SessionId = booking.SessionId;
            BookingId = booking.Id;
            OrderId = booking.OrderId;
            RowName = paymentInfo.Row;
            SeatsRange = paymentInfo.Columns;
            SeatsCount = tickets.Count;
            // Tickets are grouped by ticket type code, one TicketGroup per code, with prices
            // formatted from cents.
            TicketGroupsCollection = tickets
                .GroupBy(it => it.TicketTypeCode)
                .Select(it => new TicketGroup(it.ToList(), CurrencyFormatter.Instance.FormatPriceInCents))
                .ToList();
            TotalPrice = booking.TotalPriceCents;
            IsBonusCardUsed = booking.BonusCardBound;
        }

        // Show Legal Info Document
        private async Task ShowLegalInfoDocument(DocumentType docType)
        {
            // The first tap, or a tap after an empty result, triggers a fetch. Its loading
            // indicator stays up for the download, so OpenDocument is told not to show another.
            var isEmptyDocumentsCollection = _legalInfoDocumentsCollection == null ||
                                             _legalInfoDocumentsCollection.Count == 0;
            
            if (isEmptyDocumentsCollection)
            {
                DialogsService.ShowLoading();

                try
                {
                    _legalInfoDocumentsCollection = await DataService.FetchLegalInfoDocuments();
                }
                catch (ApiException e)
                {
                    HandleApiException(e, ErrorViewType.Alert);
                    // On a fetch failure no document is opened and the cache stays as it was, so
                    // the next tap fetches again.
                    return;
                }
            }
            
            var document = _legalInfoDocumentsCollection.FirstOrDefault(it => it.DocumentType == docType);

            // If no document of the requested type exists, a null file name is passed on.
            await OpenDocument(document?.FileName, !isEmptyDocumentsCollection);
        }

        private async Task OpenDocument(string path, bool showLoading)
        {
            if (showLoading)
            {
                DialogsService.ShowLoading();
            }

            try
            {
                await DocumentService.DownloadFileAndOpen(path);
            }
            catch (WebException)
            {
                // Download and open failures become a red snackbar shown for 4500 ms. Any other
                // exception type propagates to the caller.
                ShowErrorSnackbar(StringResources.DownloadFileError);
            }
            catch (System.IO.FileNotFoundException)
            {
                ShowErrorSnackbar(StringResources.OpenFileError);
            }

            // Reached after success or a handled error. The error path has already hidden the
            // indicator in ShowErrorSnackbar and hides it again here.
            DialogsService.HideLoading();
        }

        private void ShowErrorSnackbar(string message)
        {
            DialogsService.HideLoading();
            SnackbarService.ShowSnackbar(message, App.MainRedColor, true, 4500);
        }

        // Checking Out

        private async Task Reserve()
        {
            if (IsBusy)
            {
                return;
            }

            // Example: with a current limit of 4 and 5 seats selected, the alert shows the
            // original and current limits, and nothing is reserved.
            if (TicketsReservationLimit < SeatsCount)
            {
                var message = string.Format(StringResources.CheckOut_TicketReservationLimitation,
                    MaxTicketsReservationLimit, TicketsReservationLimit);

                await ShowAlert(message);
                return;
            }

            UpdateBusyState(true);

            // Reservation returns a Booking directly, so it shares the success path with
            // bonus-card payment.
            await ExecuteInternalProcessing(
                () => ApiService.ReserveTickets(OrderId), PaymentType.Reserve);

            UpdateBusyState(false);
        }

        private async Task InitPurchase()
        {
            if (IsBusy)
            {
                return;
            }

            // Guests without an email are sent to the email confirmation page first. The purchase
            // restarts from ReverseInit when an email string comes back.
            if (!IsLoggedIn && string.IsNullOrWhiteSpace(Email))
            {
                await CoreMethods.PushPageModel<ConfirmEmailViewModel>();
                return;
            }

            UpdateBusyState(true);

            // Four routes: a new order pays by OrderId (bonus card or card payment with email),
            // while a booking is redeemed by BookingId (bonus card or card redemption).
            if (IsDefaultPaymentFlow)
            {
                if (IsBonusCardUsed)
                {
                    await PayWithBonusCard(
                        () => ApiService.PayWithBonusCard(OrderId), PaymentType.Buy);
                }
                else
                {
                    await PayWithCreditCard(
                        () => ApiService.StartPayment(OrderId, Email), PaymentType.Buy);
                }
            }
            else
            {
                if (IsBonusCardUsed)
                {
                    await PayWithBonusCard(
                        () => ApiService.RedeemWithBonusCard(BookingId), PaymentType.RedeemReservation);
                }
                else
                {
                    await PayWithCreditCard(
                        () => ApiService.StartBookingRedemption(BookingId), PaymentType.RedeemReservation);
                }
            }

            UpdateBusyState(false);
        }

        // Processing and Finishing Payment

        private async Task ExecuteInternalProcessing(Func<Task<Booking>> processingFunc, PaymentType paymentType)
        {
            DialogsService.ShowLoading(clearMask: MaskType.None);

            // Clearing the stored event and pausing timer handling means a timer firing during the
            // request is only recorded via OnUnhandledTimerEvent. It is replayed only if the
            // request fails.
            _lastUnhandledTimerEvent = null;
            OrderService.TimerEventsHandlingEnabled = false;

            try
            {
                var booking = await processingFunc();

                try
                {
                    // Saving the booking locally is best-effort. Any exception is swallowed so the
                    // success page still opens for a completed booking.
                    await BookingsService.AddOrReplaceBooking(booking);
                }
                catch
                {
                    // ignored
                }

                DialogsService.HideLoading();

                // The order is finished before navigating, so the success page is reached with no
                // current order left active.
                OrderService.FinishCurrentOrder();

                var navigationData = new OrderSuccessParameters
                {
                    PaymentType = paymentType,
                    OrderId = OrderId,
                    Booking = booking,
                    IsBonusCard = IsBonusCardUsed,
                    TicketsCount = SeatsCount,
                    TotalPrice = TotalPrice
                };

                await CoreMethods.PushPageModel<OrderSuccessViewModel>(navigationData);
            }
            catch (ApiException e)
            {
                HandlePaymentException(e);
            }
        }

        /// <summary>
        /// The balance check runs before any request; with too little balance an alert is shown and
        /// nothing is sent.
        /// </summary>
        private async Task PayWithBonusCard(Func<Task<Booking>> paymentFunc, PaymentType paymentType)
        {
            if (!HasEnoughBonusBalance)
            {
                await ShowAlert(StringResources.CheckOut_DoesNotHaveEnoughBalance);
                return;
            }

            await ExecuteInternalProcessing(paymentFunc, paymentType);
        }

        /// <summary>
        /// Card payment only starts a payment. The API returns the payment page address and polling
        /// settings, which are handed to PaymentViewModel.
        /// </summary>
        private async Task PayWithCreditCard(Func<Task<PaymentInitData>> paymentFunc, PaymentType paymentType)
        {
            DialogsService.ShowLoading(clearMask: MaskType.None);

            _lastUnhandledTimerEvent = null;
            OrderService.TimerEventsHandlingEnabled = false;

            try
            {
                var paymentInitData = await paymentFunc();

                // Once the payment start succeeds, the order timers are stopped, so the page flow
                // from here is not interrupted by the selection timer.
                OrderService.StopOrderTimers(false);

                var navigationData = new PaymentParameters
                {
                    PaymentType = paymentType,
                    OrderId = OrderId,
                    PaymentPageUrl = paymentInitData.PaymentPageUrl,
                    IsBonusCard = IsBonusCardUsed,
                    TicketsCount = SeatsCount,
                    TotalPrice = TotalPrice,
                    Restrictions = paymentInitData.Restrictions,
                    StatusPingTimeout = paymentInitData.StatusPingTimeout,
                    StatusPingRetryCounts = paymentInitData.StatusPingRetryCounts
                };

                // For a total under one cent, no payment page is opened. The returned URL is
                // checked for "success"; if present, the booking is fetched for the order and the
                // success page opens.
                if (TotalPrice < 1)
                {
                    if (navigationData.PaymentPageUrl.Contains("success"))
                    {
                        var bookingOfSuccess = await BookingsService.GetBookingForOrder(OrderId, IsLoggedIn);

                        var navigationData1 = new OrderSuccessParameters
                        {
                            PaymentType = paymentType,
                            OrderId = OrderId,
                            Booking = bookingOfSuccess,
                            IsBonusCard = IsBonusCardUsed,
                            TicketsCount = SeatsCount,
                            TotalPrice = TotalPrice
                        };
                        DialogsService.HideLoading();
                        await CoreMethods.PushPageModel<OrderSuccessViewModel>(navigationData1);
                    }
                    else
                    {
                        DialogsService.HideLoading();
                        // Otherwise an ApiException with an empty message is raised. It is caught
                        // below and handled like any other failed payment start.
                        throw new ApiException(string.Empty);
                    }
                }
                else
                {
                    // Makes GoBack ask for confirmation and cancel the order from now on.
                    IsPaymentStarted = true;

                    DialogsService.HideLoading();
                    await CoreMethods.PushPageModel<PaymentViewModel>(navigationData);
                }
            }
            catch (ApiException e)
            {
                HandlePaymentException(e);
            }
        }

        /// <summary>
        /// Re-enables timer handling first. If a timer expired during the failed call, that event
        /// is replayed and the API error is not shown.
        /// </summary>
        private async void HandlePaymentException(ApiException apiException)
        {
            OrderService.TimerEventsHandlingEnabled = true;

            if (_lastUnhandledTimerEvent != null)
            {
                DialogsService.HideLoading();
                await OrderService.HandleTimerEvent(_lastUnhandledTimerEvent.Value);
            }
            else
            {
                var apiError = apiException?.ApiError;

                // An already-reserved error ends checkout: timers are stopped here, the error is
                // shown, and the page returns to session details. Timers are not stopped a second
                // time there.
                if (apiError != null &&
                    apiError.ErrorType == ErrorType.reservation &&
                    apiError.ErrorCode == ErrorCode.alreadyReserved)
                {
                    OrderService.StopOrderTimers(false);
                    await HandleApiExceptionAsync(apiException);
                    GoBackToSessionDetails(false);
                }
                else
                {
                    // Every other API error is shown as an alert, and the user stays on checkout.
                    HandleApiException(apiException, ErrorViewType.Alert);
                }
            }
        }

        private void OnUnhandledTimerEvent(object sender, TimerType e)
        {
            _lastUnhandledTimerEvent = e;
        }

        /// <summary>
        /// An expired selection pops only this page and passes the timer type back. A
        /// full-selection warning or an expired reservation abandons the order. Other timer types
        /// are ignored here.
        /// </summary>
        private void OnTimerEventHandled(object sender, TimerType e)
        {
            switch (e)
            {
                case TimerType.SelectionIsOver:
                    DismissAllAlerts();
                    CoreMethods.PopPageModel(e);
                    break;
                case TimerType.FullSelectionWarning:
                case TimerType.ReservationIsOver:
                    DismissAllAlerts();
                    GoBackToSessionDetails();
                    break;
            }
        }

        // Navigation

        private void GoBackToSessionDetails(bool stopTimers = true)
        {
            if (stopTimers)
            {
                OrderService.StopOrderTimers(false);
            }

            OrderService.TryCancelCurrentOrder();

            CoreMethods.RemoveFromNavigation<SeatPlanViewModel>(false);
            CoreMethods.RemoveFromNavigation<PurchaseTicketsViewModel>(false);

            // Clears the previous-model link before popping, since the pages that came before were
            // removed.
            this.ResetPreviousModel();

            CoreMethods?.PopPageModel(new ReverseInitNavigationParameters());
        }
    }
}
