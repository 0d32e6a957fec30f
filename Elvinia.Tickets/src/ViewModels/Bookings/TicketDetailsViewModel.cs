/*
 * Shows one booking's details with a cart summary and a list of actions: show the code, export to
 * wallet or calendar, buy, delete and share. Init receives the Booking. Setting it fills the
 * shared description, groups tickets by type into cart lines and picks one of three prebuilt
 * action lists by redemption and payment state. Commands push other pages with the booking, call
 * the bookings service, or use the calendar and wallet plugins, and report failures through
 * dialogs. Wallet and calendar entries are removed from the lists at runtime when unavailable or
 * after a successful calendar export.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using AppleWallet;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Polly;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels.Bookings
{
    public class TicketDetailsViewModel : ViewModelBase
    {
        private readonly IBookingsService _bookingsService;
        private readonly ISharingService SharingService;

        private Booking _booking;
        private bool _isRedemptionInProgress;


        private readonly ObservableCollection<TicketAction> _paidTicketActions;


        private readonly ObservableCollection<TicketAction> _reservationActions;

        private readonly ObservableCollection<TicketAction> _processedReservationActions;


        public TicketDetailsViewModel(IBookingsService bookingsService, ISharingService sharingService)
        {
            this._bookingsService = bookingsService;
            this.SharingService = sharingService;
            Description = new TicketDescriptionViewModel();

            // Both commands call ShowOrHideCode, which pushes the barcode page with the current
            // booking.
            ShowCodeCommand = new ActionCommand(() => ShowOrHideCode(isVisible: true));
            HideCodeCommand = new ActionCommand(() => ShowOrHideCode(isVisible: false));
            ExportToWalletCommand = new ActionCommand(ExportToWalletTickets);
            ExportToCalendarCommand = new ActionCommand(ExportToCalendarTickets);
            DeleteCommand = new ActionCommand(DeleteReservation);
            BuyTicketsCommand = new ActionCommand(BuyTickets);
            ShareCommand = new ActionCommand<object>(Share);

            // On iOS the wallet action is labelled as an Apple Wallet export, and on other
            // platforms with the e-ticket wording.
            var exportTitle = Device.RuntimePlatform == Device.iOS
                ? StringResources.Success_ExportToAppleWallet
                : StringResources.Success_ExportETicket;

            // The three lists are created once per instance and reused, so entries removed later
            // stay removed for the life of this view model.
            this._paidTicketActions = new ObservableCollection<TicketAction>
            {
                new TicketAction {Icon = "ic_qr_code.png", Title = StringResources.TicketDetails_ShowTicketCode, Command = this.ShowCodeCommand},
                new TicketAction {Icon = "ic_wallet.png", Title = exportTitle, Command = this.ExportToWalletCommand},
                new TicketAction {Icon = "ic_calendar_active.png", Title = StringResources.Success_ExportToCalendar, Command = this.ExportToCalendarCommand},
            };

            this._reservationActions = new ObservableCollection<TicketAction>
            {
                new TicketAction {Icon = "ic_myaccount_tickets.png", Title = StringResources.TicketDetails_BuyTickets, Command = this.BuyTicketsCommand},
                new TicketAction {Icon = "ic_barcode.png", Title = StringResources.TicketDetails_ShowReservationBarcode, Command = this.ShowCodeCommand},
                new TicketAction {Icon = "ic_wallet.png", Title = exportTitle, Command = this.ExportToWalletCommand},
                new TicketAction {Icon = "ic_calendar_active.png", Title = StringResources.Success_ExportToCalendar, Command = this.ExportToCalendarCommand},
                new TicketAction {Icon = "ic_delete.png", Title = StringResources.TicketDetails_DeleteReservation, Command = this.DeleteCommand}
            };

            // Once redemption is in progress, showing the reservation barcode is the only action
            // offered.
            this._processedReservationActions = new ObservableCollection<TicketAction>
            {
                new TicketAction {Icon = "ic_barcode.png", Title = StringResources.TicketDetails_ShowReservationBarcode, Command = this.ShowCodeCommand},
            };

            // If the PassKit availability check throws, the exception is swallowed and the wallet
            // actions stay in the lists.
            try
            {
                if (!PKPassWrapper.IsPassKitAvailable)
                {
                    // The wallet entry is found by its command. Removing the null that
                    // FirstOrDefault returns when nothing matches just returns false.
                    this._reservationActions.Remove(this._reservationActions.FirstOrDefault(c => c.Command == this.ExportToWalletCommand));
                    this._paidTicketActions.Remove(this._paidTicketActions.FirstOrDefault(c => c.Command == this.ExportToWalletCommand));
                }
            }
            catch { }
        }


        public TicketDescriptionViewModel Description { get; private set; }


        public ActionCommand ShowCodeCommand { get; private set; }


        public ActionCommand HideCodeCommand { get; private set; }


        public ActionCommand ExportToWalletCommand { get; private set; }


        public ActionCommand ExportToCalendarCommand { get; private set; }

        public ActionCommand BuyTicketsCommand { get; private set; }

        public ActionCommand DeleteCommand { get; private set; }

        public ActionCommand<object> ShareCommand { get; private set; }

        public Booking Booking
        {
            get => _booking;
            private set
            {
                if (SetProperty(ref _booking, value))
                {
                    PopulateBooking();
                }
            }
        }

        private IList<ShoppingCartItemViewModel> _shoppingCartItems = new List<ShoppingCartItemViewModel>();

        public IList<ShoppingCartItemViewModel> ShoppingCartItems
        {
            get => this._shoppingCartItems;
            private set => SetProperty(ref this._shoppingCartItems, value);
        }


        private ObservableCollection<TicketAction> _ticketActions = new ObservableCollection<TicketAction>();
        public ObservableCollection<TicketAction> TicketActions
        {
            get => this._ticketActions;
            set => SetProperty(ref this._ticketActions, value);
        }

        public bool IsRedemptionInProgress
        {
            get => _isRedemptionInProgress;
            set => SetProperty(ref this._isRedemptionInProgress, value);
        }

        /// <summary>
        /// True when the booking has a session without allocated seating. No booking or no session
        /// gives false.
        /// </summary>
        public bool IsDriveInCinema => Booking?.Session != null && (!Booking?.Session?.IsAllocatedSeating ?? true);

        public override async void Init(object initData)
        {
            base.Init(initData);

            // Setting Booking triggers PopulateBooking, which fills every derived field. The cast
            // throws if initData is not a Booking.
            this.Booking = (Booking)initData;
        }

        private void PopulateBooking()
        {
            this.Description.Init(this.Booking);

            // Each ticket type becomes one cart line. For example, two adult tickets and one child
            // ticket give lines of 2 x and 1 x.
            var grouppedTickets = this.Booking.Tickets.GroupBy(t => t.TicketType);

            this.ShoppingCartItems = grouppedTickets.Select(g => new ShoppingCartItemViewModel(g)).ToList();

            // The redemption state is copied onto this view model so the bound flag raises change
            // notification.
            this.IsRedemptionInProgress = this.Booking.IsRedemptionInProgress;


            // Redemption in progress takes precedence over payment state. Otherwise paid bookings
            // get the paid list and all others the reservation list.
            this.TicketActions = this.IsRedemptionInProgress ? this._processedReservationActions :
                this.Booking.IsPaid ? this._paidTicketActions : this._reservationActions;


            // Drive-in bookings lose the wallet export. The entry is removed from the shared list
            // instance itself, so it is gone for later bookings shown by this view model too.
            if (this.IsDriveInCinema && this.TicketActions != null && this.TicketActions.Count > 0)
            {
                var walletItem = this.TicketActions.FirstOrDefault(c => c.Command == this.ExportToWalletCommand);
                if (walletItem != null)
                {
                    this.TicketActions.Remove(walletItem);
                }
            }


        }

        private async Task DeleteReservation()
        {
            var confirmConfig = new ConfirmConfig
            {
                Title = StringResources.TicketDetails_DeleteReservation,
                Message = StringResources.TicketDetails_CancellationConfirmationMessage,
                OkText = StringResources.Common_Yes,
                CancelText = StringResources.Common_No
            };
            // Declining the confirmation returns before any loading indicator or service call.
            var result = await DialogsService.ConfirmAsync(confirmConfig);
            if (!result)
            {
                return;
            }

            try
            {
                DialogsService.ShowLoading();
                await this._bookingsService.CancelReservation(this.Booking);
                AnalyticsService.FirebaseAnalytics.LogManualCancellationOfReservationEvent();

                // Navigation and error handling happen only while this page is active, and the
                // finally block hides the loading indicator in every case.
                if (IsViewModelActive)
                {
                    // Removes the order success page model from the navigation stack before going
                    // back.
                    this.CoreMethods.RemoveFromNavigation<OrderSuccessViewModel>();
                    GoBack();
                }

            }
            catch (Exception ex)
            {
                if (IsViewModelActive)
                {
                    HandleApiException(ex);
                }

            }
            finally
            {
                DialogsService.HideLoading();
            }
        }

        /// <summary>
        /// Opens checkout with this booking.
        /// </summary>
        private async Task BuyTickets()
        {
            await this.CoreMethods.PushPageModel<CheckoutViewModel>(this.Booking);
        }

        private async void ExportToCalendarTickets()
        {
            try
            {
                // Requests calendar write permission when it is not already granted, then goes on
                // with the export either way.
                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.CalendarWrite>();
                if (status != PermissionStatus.Granted)
                {
                    await Permissions.RequestAsync<Permissions.CalendarWrite>();
                }

                DateTime showTime = _booking.Session.ShowTime.DateTime;
                // The event length is the film run time in minutes, or 120 when film data is
                // missing. For example, a 19:00 show with 95 minutes ends at 20:35.
                int minutes = _booking.Session.ScheduledFilm?.Film?.RunTime ?? 120;
                var endTime = showTime.AddMinutes(minutes);

                if(await CalendarPlugin.CalendarManager.Current.AddAppointment(_booking.MovieName,
                    _booking.CinemaName, showTime, endTime))
                {
                    DialogsService.Toast(StringResources.Success_CalendarExportSuccess);
                    // After a successful export, the calendar entry is removed from the current
                    // action list so it cannot be triggered again from it.
                    TicketActions.Remove(TicketActions.FirstOrDefault(c => c.Command == this.ExportToCalendarCommand));
                }
                else
                {
                    DialogsService.Toast(StringResources.Error_CalendarExport);
                }

            }
            catch
            {
                // Any exception, including one from missing session data, ends in the same error
                // toast as a failed add.
                DialogsService.Toast(StringResources.Error_CalendarExport);
            }
        }


        /// <summary>
        /// Looks for an existing appointment with the movie name and the same computed start and
        /// end times. Any exception is treated as not found.
        /// </summary>
        private async Task<bool> IsCurrentSessionInCalendar()
        {
            try
            {
                DateTime showTime = _booking.Session.ShowTime.DateTime;
                int minutes = _booking.Session.ScheduledFilm?.Film?.RunTime ?? 120;
                var endTime = showTime.AddMinutes(minutes);
                return await CalendarPlugin.CalendarManager.Current.AppointmentExists(_booking.MovieName, showTime, endTime);
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Loads the wallet package for the booking from the bookings service and adds it to the
        /// device's library, with iOS also handling passes that are already present.
        /// </summary>
        private async Task ExportToWalletTickets()
        {
            try
            {
                var passkit = await _bookingsService.LoadWalletPackage(Booking);

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS a pass already in the library is replaced and the user is told it was
                    // updated. A new pass is simply added.
                    if (passkit.ContainsInLibrary())
                    {
                        passkit.Replace();
                        await DialogsService.AlertAsync(StringResources.TicketDetails_TicketUpdatedInWallet, StringResources.Common_SuccessTitle);
                    }
                    else
                    {
                        passkit.AddToLibrary();
                    }
                }
                else
                {
                    passkit.AddToLibrary();
                }
                // The export event is logged after any add or replace that did not throw.
                AnalyticsService.FirebaseAnalytics.LogExportToExternalWalletAppEvent();
            }
            catch (ApiException ex)
            {
                // API failures go to the shared API error handler. Any other failure shows a
                // platform-specific wallet error alert. Both happen only while this page is
                // active.
                if (IsViewModelActive)
                {
                    HandleApiException(ex);
                }
            }
            catch
            {
                if (!IsViewModelActive)
                {
                    return;
                }

                
                var message = Device.RuntimePlatform == Device.iOS ? StringResources.Success_ExportToAppleWalletError : StringResources.Success_ExportToETicketApplicationError;
                await DialogsService.AlertAsync(message, title: StringResources.Common_ErrorTitle);
            }
        }

        private async Task ShowOrHideCode(bool isVisible)
        {
            await this.CoreMethods.PushPageModel<TicketBarcodeViewModel>(this.Booking);
        }

        private async Task Share(object shareButton)
        {
            // Unlike the barcode page, this path always shares text, for paid and unpaid bookings
            // alike, anchored to the pressed button.
            await ExecuteActionSafe(async () =>
            {
                var sharingDescription = await this.Description.CreateSharingDescription();
                await this.SharingService.Share(sharingDescription, options: new SharingOptions
                {
                    VisualAnchor = new VisualAnchor(shareButton)
                });
            });

        }
    }

    /// <summary>
    /// One entry in an action list: a command with the title and icon shown for it.
    /// </summary>
    public class TicketAction
    {
        public ICommand Command { get; set; }

        public string Title { get; set; }

        public string Icon { get; set; }
    }
}
