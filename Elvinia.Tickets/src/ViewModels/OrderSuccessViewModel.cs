/*
 * Confirms a completed order and offers follow-up actions for the booking passed in. Init reads
 * PaymentType and Booking from OrderSuccessParameters. Whether a Booking is present decides the
 * ticket details link, the My tickets text, the wallet export and the calendar export. Wallet
 * export loads a pass from the bookings service. On iOS a pass already in the library is replaced
 * instead of added. A successful calendar export hides its button. GoBack strips every
 * purchase-flow page from the stack before popping with reverse-init parameters.
 */
using System.Threading.Tasks;
using AppleWallet;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Extensions.FreshMvvm;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Bookings;
using Elvinia.Tickets.ViewModels.Common;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels
{
    /// <summary>
    /// Shown after a purchase, reservation, redemption or bonus card recharge went through. The
    /// ticket actions appear only when a booking came with the result.
    /// </summary>
    public class OrderSuccessViewModel : ViewModelBase
    {
        private readonly IBookingsService BookingsService;
        private readonly IAccountService AccountService;

        private PaymentType _paymentType;
        private Booking _booking;
        /// <summary>
        /// True only while a booking exists and it has not yet been exported; a success turns it
        /// off, so the export is offered once.
        /// </summary>
        private bool _hasCalendarExportAction;

        public OrderSuccessViewModel(IBookingsService bookingsService, IAccountService accountService)
        {
            BookingsService = bookingsService;
            AccountService = accountService;

            // Opens the booking's ticket details; it is shown only when IsTicketAction is true.
            SuccessActionCommand = new ActionCommand(() => CoreMethods.PushPageModel<TicketDetailsViewModel>(Booking));
            ExportToWalletCommand = new ActionCommand(ExportToWallet);
            CalendarExportActionCommand = new ActionCommand(ExportToCalendar);
        }

        public ActionCommand SuccessActionCommand { get; }
        public ActionCommand ExportToWalletCommand { get; }
        public ActionCommand CalendarExportActionCommand { get; }

        public PaymentType PaymentType
        {
            get => _paymentType;
            private set => SetProperty(ref _paymentType, value);
        }

        public Booking Booking
        {
            get => _booking;
            private set => SetProperty(ref _booking, value);
        }

        public string ActionDetailsText => Booking?.HelpInfo;

        public bool IsTicketAction => Booking != null;

        /// <summary>
        /// Only a signed-in user has the My tickets section.
        /// </summary>
        public bool HasMyTicketsSectionText => Booking != null && AccountService.IsLoggedIn;

        /// <summary>
        /// The button wording depends only on the platform; availability is decided separately by
        /// HasExportButton.
        /// </summary>
        public string ExportTicketButtonText => Device.RuntimePlatform == Device.iOS
            ? StringResources.Success_ExportToAppleWallet
            : StringResources.Success_ExportETicket;

        /// <summary>
        /// Both a booking and a usable wallet are required.
        /// </summary>
        public bool HasExportButton => Booking != null && IsPassKitAvailable();

        public string CalendarExportButtonText => StringResources.Success_ExportToCalendar;

        public bool HasCalendarExportAction
        {
            get => _hasCalendarExportAction;
            private set => SetProperty(ref _hasCalendarExportAction, value);
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            var parameters = (OrderSuccessParameters)initData;
            PaymentType = parameters.PaymentType;
            Booking = parameters.Booking;
            // Set once per Init; only a successful ExportToCalendar clears it afterwards.
            HasCalendarExportAction = Booking != null;

            // These properties derive from Booking and have no setters, so they are raised by hand
            // after Booking changes.
            OnPropertyChanged(nameof(ActionDetailsText));
            OnPropertyChanged(nameof(IsTicketAction));
            OnPropertyChanged(nameof(HasMyTicketsSectionText));
            OnPropertyChanged(nameof(HasExportButton));
        }

        /// <summary>
        /// Closes the whole purchase flow and returns, with a reload, to the page it started from.
        /// </summary>
        public override void GoBack(bool isModal = false)
        {
            CoreMethods.RemoveFromNavigation<PaymentViewModel>();
            CoreMethods.RemoveFromNavigation<CheckoutViewModel>();
            CoreMethods.RemoveFromNavigation<SeatPlanViewModel>();
            CoreMethods.RemoveFromNavigation<PurchaseTicketsViewModel>();
            CoreMethods.RemoveFromNavigation<BonusCardRechargeViewModel>();
            // The ticket details of a redeemed reservation are out of date.
            if (PaymentType == PaymentType.Redemption)
            {
                // Removed only for a redemption, since the other payment types have no ticket
                // details page in their flow.
                CoreMethods.RemoveFromNavigation<TicketDetailsViewModel>();
            }

            this.ResetPreviousModel();
            CoreMethods.PopPageModel(new ReverseInitNavigationParameters());
        }

        private static bool IsPassKitAvailable()
        {
            try
            {
                // Any exception while checking counts as no wallet, so the button is hidden rather
                // than failing.
                return PKPassWrapper.IsPassKitAvailable;
            }
            catch
            {
                return false;
            }
        }

        private async Task ExportToWallet()
        {
            try
            {
                var passkit = await BookingsService.LoadWalletPackage(Booking);

                // On iOS a pass already in the library is replaced and the user is told;
                // otherwise, and on other platforms, it is added.
                if (Device.RuntimePlatform == Device.iOS && passkit.ContainsInLibrary())
                {
                    passkit.Replace();
                    await DialogsService.AlertAsync(StringResources.TicketDetails_TicketUpdatedInWallet, StringResources.Common_SuccessTitle);
                }
                else
                {
                    passkit.AddToLibrary();
                }
                AnalyticsService.FirebaseAnalytics.LogExportToExternalWalletAppEvent();
            }
            catch (ApiException ex)
            {
                // API errors are shown only if this page is still active when the call ends.
                if (IsViewModelActive)
                {
                    HandleApiException(ex, ErrorViewType.Alert);
                }
            }
            catch
            {
                if (IsViewModelActive)
                {
                    // Any other failure gets a platform-specific message in an alert.
                    var message = Device.RuntimePlatform == Device.iOS ? StringResources.Success_ExportToAppleWalletError : StringResources.Success_ExportToETicketApplicationError;
                    await DialogsService.AlertAsync(message, title: StringResources.Common_ErrorTitle);
                }
            }
        }

        private async Task ExportToCalendar()
        {
            try
            {
                // The permission request's result is not checked; the appointment is attempted
                // either way.
                if (await Permissions.CheckStatusAsync<Permissions.CalendarWrite>() != PermissionStatus.Granted)
                {
                    await Permissions.RequestAsync<Permissions.CalendarWrite>();
                }

                // Without a known run time the appointment lasts 120 minutes.
                var start = Booking.SessionStartDate.DateTime;
                // For example, a 19:00 start with a RunTime of 95 gives an end of 20:35; with no
                // run time the end is 21:00.
                var end = start.AddMinutes(Booking.Session?.ScheduledFilm?.Film?.RunTime ?? 120);

                // The movie name becomes the title and the cinema name the location.
                if (await CalendarPlugin.CalendarManager.Current.AddAppointment(Booking.MovieName, Booking.CinemaName, start, end))
                {
                    DialogsService.Toast(StringResources.Success_CalendarExportSuccess);
                    // Hiding the button stops a second export of the same appointment.
                    HasCalendarExportAction = false;
                }
                else
                {
                    DialogsService.Toast(StringResources.Error_CalendarExport);
                }
            }
            catch
            {
                // Any exception, including one from the permission calls, shows the same error
                // toast.
                DialogsService.Toast(StringResources.Error_CalendarExport);
            }
        }
    }
}
