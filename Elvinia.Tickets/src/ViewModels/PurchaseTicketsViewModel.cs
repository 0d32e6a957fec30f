/*
 * Backs the page where the user chooses how many adult, child, car, extra-person and berth tickets
 * to buy for one session, paying either normally or with a bonus card. Init stores the session id,
 * PerformRequest fetches the session details by that id, and OnDataChanged re-announces every
 * bound property derived from them. Every add and remove command goes through AddTicketCounter,
 * which checks the running total against MaxTicketsLimit before writing to either the regular or
 * the bonus counter, while the Result* properties expose whichever set is active. NextCommand is
 * enabled once that total is above zero. For sessions with allocated seating it opens the seat
 * plan. Otherwise it creates an order on the server and opens checkout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Models.Requests;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.ViewModels.Login;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Rendering;

namespace Elvinia.Tickets.ViewModels
{
    /// <summary>
    /// Also implements INeedsReloadViewModel through the NeedsReload flag, which ViewIsAppearing
    /// checks each time the page is shown.
    /// </summary>
    public class PurchaseTicketsViewModel : ItemViewModel<SessionDetails>, INeedsReloadViewModel
    {
        protected readonly IAccountService AccountService;
        protected readonly ISnackbarService SnackbarService;
        private readonly IOrderService OrderService;
        private readonly IElviniaApiService ApiService;

        /// <summary>
        /// Passed to the snackbar in ShowTicketsLimitation: 64 on tablets, 56 on other devices.
        /// </summary>
        private static readonly int _nextButtonHeight = Device.Idiom == TargetIdiom.Tablet ? 64 : 56;

        private bool _needsReload;
        /// <summary>
        /// Counters come in a regular set and a bonus set, and child tickets have only a regular
        /// counter. IsBonusCardUsed decides which set counts, through the Result* properties.
        /// </summary>
        private int _bonusAdultCounter;
        private int _adultCounter;
        private int _childCounter;
        private int _BonusCarCounter;
        private int _carCounter;
        private int _carAdditionalCounter;
        private int _bonusCarAdditionalCounter;
        private int _carBerthCounter;
        private int _bonusCarBerthCounter;
        private bool _isBonusCardUsed;
        /// <summary>
        /// Set after CreateOrder has created a server order, so later calls on this instance reuse
        /// OrderService.CurrentOrderId instead of creating another order.
        /// </summary>
        private bool _isOrderInit;

        /// <summary>
        /// Filled by CreateOrder from the tickets in the server's order, grouped by ticket type
        /// code, then handed to checkout.
        /// </summary>
        public List<TicketGroup> TicketGroupsCollection
        { 
            get;
            private set; 
        }

        /// <summary>
        /// When true, the next ViewIsAppearing reloads the data. ReloadData clears it only after
        /// loading has finished.
        /// </summary>
        public bool NeedsReload
        {
            get => _needsReload;
            set => SetProperty(ref _needsReload, value);
        }

        protected string SessionId { get; set; }

        /// <summary>
        /// Reads OriginalRestrictions and picks the bonus-card limit while the card is in use. With
        /// no restrictions it is 0, so VerifyTicketsLimit rejects every addition.
        /// </summary>
        protected int MaxTicketsLimit
        {
            get
            {
                return IsBonusCardUsed
                     ? OriginalRestrictions?.MaxBonusCardTickets ?? 0
                     : OriginalRestrictions?.MaxTickets ?? 0;

            }
        }

        /// <summary>
        /// Takes the larger of the two values from Restrictions, not OriginalRestrictions. For
        /// example, MaxBonusCardTickets 0 and MaxReservedBonusTickets 2 give 2, which counts as
        /// spare bonus tickets.
        /// </summary>
        protected int AvailableBonusCardTickets
        {
            get { return Math.Max(Restrictions?.MaxBonusCardTickets ?? 0, Restrictions?.MaxReservedBonusTickets ?? 0); }
        }

        protected string DateString
        {
            get { return Session?.ShowTime.ToDateString("d"); }
        }

        protected string TimeString
        {
            get { return Session?.ShowTime.DateTime.ToShortTimeString(); }
        }

        protected ScheduledMovie Movie => Data?.ScheduledFilm;
        protected Session Session => Data?.Session;
        protected Restrictions Restrictions => Data?.Restrictions;
        protected TicketsRestrictions OriginalRestrictions => Restrictions?.OriginalRestrictions;
        protected BonusBalance UserBalance => Data?.UserBalance;
        protected BonusCardType BonusCardType => UserBalance?.CardType ?? BonusCardType.None;

        #region General data
        public string DateTimeAndHall
        {
            // With no session loaded, the null parts interpolate as empty text, leaving only the
            // space and the comma.
            get { return $"{DateString} {TimeString}, {HallName}"; }
        }

        public string CinemaName => Session?.CinemaName;

        public string HallName => Session?.ScreenName;

        public string Technologies
        {
            get
            {
                // Flattens Session.Technologies one level with SelectMany and joins the result
                // with the ToCommaString helper. Null when the session or its list is null.
                return Session?.Technologies?.SelectMany(i => i).ToCommaString();
            }
        }
        #endregion

        #region DataFromScheduledMovie
        public string PosterUrl => Movie?.Film?.PosterImage;

        public string MovieTitle => Movie?.Title;

        public string AgeRating => Movie?.AgeRatingDescription;

        public bool IsAgeRatingImageVisible => false;
        #endregion

        #region BonusCard
        /// <summary>
        /// 0 when no balance has been loaded.
        /// </summary>
        public double BonusCardCredit => UserBalance?.CardBalance ?? 0.0f;
        #endregion

        #region Counters
        /// <summary>
        /// The counter setters only store the value and notify. Non-negativity and the total limit
        /// are enforced by AddTicketCounter, not here.
        /// </summary>
        public int BonusAdultCounter
        {
            get => _bonusAdultCounter;
            set
            {
                SetProperty(ref _bonusAdultCounter, value);
            }
        }

        public int AdultCounter
        {
            get => _adultCounter;
            set
            {
                SetProperty(ref _adultCounter, value);
            }
        }

        public int ChildCounter
        {
            get => _childCounter;
            set
            {
                SetProperty(ref _childCounter, value);
            }
        }

        public bool CanBuy
        {
            get { return true; }
        }

        public int BonusCarCounter
        {
            get => _BonusCarCounter;
            set => SetProperty(ref _BonusCarCounter, value);
        }

        public int CarCounter
        {
            get => _carCounter;
            set => SetProperty(ref _carCounter, value);
        }

        public int CarAdditionalCounter
        {
            get => _carAdditionalCounter;
            set => SetProperty(ref _carAdditionalCounter, value);
        }

        public int BonusCarAdditionalCounter
        {
            get => _bonusCarAdditionalCounter;
            set => SetProperty(ref _bonusCarAdditionalCounter, value);
        }

        public int CarBerthCounter
        {
            get => _carBerthCounter;
            set => SetProperty(ref _carBerthCounter, value);
        }

        public int BonusCarBerthCounter
        {
            get => _bonusCarBerthCounter;
            set => SetProperty(ref _bonusCarBerthCounter, value);
        }

        /// <summary>
        /// The Result* values are what the page, the limit check and the order use: bonus counters
        /// while the card is on, regular ones otherwise. Children count as 0 under the bonus card
        /// because they have no bonus counter.
        /// </summary>
        public int ResultAdultCounter => IsBonusCardUsed ? BonusAdultCounter : AdultCounter;

        public int ResultChildCounter => !IsBonusCardUsed ? ChildCounter : 0;

        public int ResultCarCounter => !IsBonusCardUsed ? CarCounter : BonusCarCounter;

        public int ResultCarAdditionalCounter => !IsBonusCardUsed ? CarAdditionalCounter : BonusCarAdditionalCounter;

        public int ResultCarBerthCounter => !IsBonusCardUsed ? CarBerthCounter : BonusCarBerthCounter;

        #endregion

        /// <summary>
        /// 0 when the session has no restrictions.
        /// </summary>
        public int ReservationLimit => OriginalRestrictions?.MaxReservedTickets ?? 0;

        public bool IsLoggedIn => AccountService.IsLoggedIn;

        public bool IsChildAvailable => Data?.HasChildTickets == true;

        /// <summary>
        /// Every assignment zeroes all car, extra-person and berth counters in both sets, even when
        /// the value does not change, while adult and child counters keep their values. For
        /// example, with 2 regular adults, 1 car and 0 bonus adults, switching the card on clears
        /// the car and makes ResultAdultCounter 0, so the total drops to 0.
        /// </summary>
        public bool IsBonusCardUsed
        {
            get => _isBonusCardUsed;
            set
            {
                CarAdditionalCounter = BonusCarAdditionalCounter = 0;
                CarBerthCounter = BonusCarBerthCounter = 0;
                BonusCarCounter = CarCounter = 0;
                // Notifications and the NextCommand refresh happen only on a real change, because
                // only then do the Result* values switch to the other counter set.
                if (SetProperty(ref _isBonusCardUsed, value))
                {
                    OnPropertyChanged(nameof(ResultAdultCounter));
                    OnPropertyChanged(nameof(ResultCarCounter));
                    OnPropertyChanged(nameof(ResultCarCounter));
                    OnPropertyChanged(nameof(ResultCarAdditionalCounter));
                    OnPropertyChanged(nameof(ResultCarBerthCounter));
                    OnPropertyChanged(nameof(IsChildAvailable));
                    OnPropertyChanged(nameof(IsDriveInCinema));
                    OnPropertyChanged(nameof(ShowBonusCardLimitText));

					ChangeCanExecuteNextCommand();
                }

            }
        }

        /// <summary>
        /// Any balance of at least 0.1 counts as enough. With no balance loaded, BonusCardCredit is
        /// 0, which fails this check.
        /// </summary>
        public bool HasEnoughBonusCardCredit => BonusCardCredit >= 0.1;

        public bool HasBonusCard=> BonusCardType != BonusCardType.None;

        public bool HasFamilyClubCard => BonusCardType == BonusCardType.FamilyClub;

        public bool HasBonusCardSpareTickets => AvailableBonusCardTickets > 0;

        /// <summary>
        /// Shown when the card could be used at all, and either it is already on or there are no
        /// spare bonus tickets for this session.
        /// </summary>
        public bool ShowBonusCardLimitText => IsBonusCardAvailable && (IsBonusCardUsed || !IsBonusCardAvailableByDay);

        /// <summary>
        /// Requires a logged-in user with a card type other than None or FamilyClub, at a session
        /// that is not drive-in.
        /// </summary>
        public bool IsBonusCardAvailable => IsLoggedIn &&
                                            HasBonusCard &&
                                            !HasFamilyClubCard &&
                                            !IsDriveInCinema;

        public bool IsBonusCardAvailableByDay => IsBonusCardAvailable &&
                                                 HasBonusCardSpareTickets;

        /// <summary>
        /// True when IsAllocatedSeating is false or null, including when no session is loaded. Only
        /// a true value from the server makes it false.
        /// </summary>
        public bool IsDriveInCinema => !Session?.IsAllocatedSeating == true || Session?.IsAllocatedSeating == null;

        public bool IsBonusCardAvailableByCredit => IsBonusCardAvailable &&
                                                    HasEnoughBonusCardCredit;

        public ICommand AddBonusAdultTicketCommand { get; }

        public ICommand AddAdultTicketCommand { get; }

        public ICommand AddChildTicketCommand { get; }

        public ICommand AddBonusCarTicketCommand { get; }

        public ICommand AddCarTicketCommand { get; }

        public ICommand AddBonusCarAdditionalTicketCommand { get; }

        public ICommand AddCarAdditionalTicketCommand { get; }

        public ICommand AddBonusCarBerthTicketCommand { get; }

        public ICommand AddCarBerthTicketCommand { get; }

        public ICommand RemoveBonusAdultTicketCommand { get; }

        public ICommand RemoveAdultTicketCommand { get; }

        public ICommand RemoveChildTicketCommand { get; }

        public ICommand RemoveBonusCarTicketCommand { get; }

        public ICommand RemoveCarTicketCommand { get; }

        public ICommand RemoveBonusCarAdditionalTicketCommand { get; }

        public ICommand RemoveCarAdditionalTicketCommand { get; }

        public ICommand RemoveBonusCarBerthTicketCommand { get; }

        public ICommand RemoveCarBerthTicketCommand { get; }

        public ICommand LoginCommand { get; }

        public ICommand BonusCardCommand { get; }

        public ICommand NextCommand { get; }

        public int TotalPrice { get; private set; }

        public PurchaseTicketsViewModel(
            IAccountService accountService,
            ISnackbarService snackbarService,
            IOrderService orderService,
            IElviniaApiService apiService)
        {
            AccountService = accountService;
            SnackbarService = snackbarService;
            OrderService = orderService;
            ApiService = apiService;

            // Each add or remove command calls AddTicketCounter with +1 or -1, the ticket kind,
            // and whether it targets the bonus counter.
            AddBonusAdultTicketCommand = new ActionCommand(() => { AddTicketCounter(1, TicketType.Adult, true);  });
            AddAdultTicketCommand = new ActionCommand(() => { AddTicketCounter(1, TicketType.Adult, false); });
            AddChildTicketCommand = new ActionCommand(() => { AddTicketCounter(1, TicketType.Child, false); });


            RemoveBonusAdultTicketCommand = new ActionCommand(() => { AddTicketCounter(-1, TicketType.Adult, true); });
            RemoveAdultTicketCommand = new ActionCommand(() => { AddTicketCounter(-1, TicketType.Adult, false); });
            RemoveChildTicketCommand = new ActionCommand(() => { AddTicketCounter(-1, TicketType.Child, false); });

            AddBonusCarTicketCommand = new ActionCommand(() => { AddTicketCounter(1, TicketType.Car, true); });
            AddCarTicketCommand = new ActionCommand(() => { AddTicketCounter(1, TicketType.Car, false); });

            AddBonusCarAdditionalTicketCommand = new ActionCommand(() => { AddTicketCounter(1, TicketType.CarAdditional, true); });
            AddCarAdditionalTicketCommand = new ActionCommand(() => { AddTicketCounter(1, TicketType.CarAdditional, false); });

            AddBonusCarBerthTicketCommand = new ActionCommand(() => { AddTicketCounter(1, TicketType.CarBerth, true); });
            AddCarBerthTicketCommand = new ActionCommand(() => { AddTicketCounter(1, TicketType.CarBerth, false); });

            RemoveBonusCarTicketCommand = new ActionCommand(() => { AddTicketCounter(-1, TicketType.Car, true); });
            RemoveCarTicketCommand = new ActionCommand(() => { AddTicketCounter(-1, TicketType.Car, false); });

            RemoveBonusCarAdditionalTicketCommand = new ActionCommand(() => { AddTicketCounter(-1, TicketType.CarAdditional, true); });
            RemoveCarAdditionalTicketCommand = new ActionCommand(() => { AddTicketCounter(-1, TicketType.CarAdditional, false); });

            RemoveBonusCarBerthTicketCommand = new ActionCommand(() => { AddTicketCounter(-1, TicketType.CarBerth, true); });
            RemoveCarBerthTicketCommand = new ActionCommand(() => { AddTicketCounter(-1, TicketType.CarBerth, false); });

            LoginCommand = new ActionCommand(async () => 
                                             {
                                                 await ShowModalPage<LoginViewModel>();
                                             });

            // Toggling goes through the IsBonusCardUsed setter, so the car, extra-person and berth
            // counters are cleared on every press.
            BonusCardCommand = new ActionCommand(() =>
                                                 {
                                                     IsBonusCardUsed = !IsBonusCardUsed;
                                                 });

            // Can execute only while the sum of all Result* counters is positive.
            // ChangeCanExecuteNextCommand asks the UI to re-query this after each counter change
            // and each real card toggle.
            NextCommand = new ActionCommand(ShowSeatPlan, () => ResultAdultCounter + ResultChildCounter + ResultCarCounter
                                            + ResultCarAdditionalCounter + ResultCarBerthCounter > 0);
        }

        /// <summary>
        /// initData must be a Session. Any other type makes the cast throw, and null makes
        /// session.Id throw.
        /// </summary>
        public override void Init(object initData)
        {
            var session = (Session) initData;
            // SessionId is the only key PerformRequest passes to GetSession, so it is stored
            // before base.Init runs.
            SessionId = session.Id;

            base.Init(initData);
        }


        /// <summary>
        /// Returns the details as fetched, possibly null. When the restrictions ask for a secondary
        /// currency, it first configures the shared CurrencyFormatter instance, and every later
        /// price formatted through that instance uses this setting.
        /// </summary>
        public override async Task<SessionDetails> PerformRequest(RequestSettings request)
        {
            var sessionDetails = await AccountService.GetSession(SessionId);              

            var restrictions = sessionDetails?.Restrictions;
            if (restrictions != null && restrictions.showSecundaryCurrency)
            {
                // Carries the secondary currency code and conversion factor into the formatter,
                // alongside the primary currency code.
                var information = new SecundaryCurrencyInformation
                {
                    SecundaryCurrencyCode = restrictions.SecundaryCurrencyCode,
                    ConversionFactor = restrictions.CurrencyConversionFactor,
                };

                if (restrictions.showSecundaryCurrency)
                {
                    CurrencyFormatter.Instance.SetCurrencyFormat("{1:###,##0.00} {0} ({3:###,##0.00} {2})", restrictions.PrimaryCurrencyCode, null, null, information);
                }
            }

            return sessionDetails;
        }

        /// <summary>
        /// All of these properties are computed from Data and have no setters of their own, so
        /// bindings see new values only through these notifications.
        /// </summary>
        protected override void OnDataChanged()
        {
            base.OnDataChanged();

            OnPropertyChanged(nameof(CinemaName));
            OnPropertyChanged(nameof(DateTimeAndHall));
            OnPropertyChanged(nameof(Technologies));
            OnPropertyChanged(nameof(PosterUrl));
            OnPropertyChanged(nameof(MovieTitle));
            OnPropertyChanged(nameof(AgeRating));
            OnPropertyChanged(nameof(IsAgeRatingImageVisible));
            OnPropertyChanged(nameof(IsChildAvailable));
            OnPropertyChanged(nameof(BonusCardCredit));
            OnPropertyChanged(nameof(HasBonusCard));
            OnPropertyChanged(nameof(HasBonusCardSpareTickets));
            OnPropertyChanged(nameof(ShowBonusCardLimitText));
            OnPropertyChanged(nameof(IsLoggedIn));
            OnPropertyChanged(nameof(IsBonusCardAvailable));
            OnPropertyChanged(nameof(IsBonusCardAvailableByCredit));
            OnPropertyChanged(nameof(IsBonusCardAvailableByDay));
            OnPropertyChanged(nameof(IsDriveInCinema));
            OnPropertyChanged(nameof(ReservationLimit));
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            if (NeedsReload)
            {
                ReloadData();
            }
        }

        /// <summary>
        /// Reset runs before LoadData so the loaded details start from a clean state. If LoadData
        /// throws, NeedsReload stays true and the next appearance tries again.
        /// </summary>
        private async void ReloadData()
        {
            if (NeedsReload)
            {
                Reset();

                await LoadData();
                NeedsReload = false;
            }
        }

        /// <summary>
        /// Computes the new value from the active Result* counter for that ticket kind. It then
        /// writes to the bonus or regular counter according to isBonus. A child ticket is written
        /// only when isBonus is false.
        /// </summary>
        private void AddTicketCounter(int increment, TicketType ticketType, bool isBonus)
        {
            var newValue = 0;
            switch (ticketType)
            {
                case TicketType.Adult:
                    newValue = ResultAdultCounter + increment;
                    break;
                case TicketType.Child:
                    newValue = ResultChildCounter + increment;
                    break;
                case TicketType.Car:
                    newValue = ResultCarCounter + increment;
                    break;
                case TicketType.CarAdditional:
                    newValue = ResultCarAdditionalCounter + increment;
                    break;
                case TicketType.CarBerth:
                    newValue = ResultCarBerthCounter + increment;
                    break;
            }

            // The negative check comes first, so removing at zero stops silently without calling
            // VerifyTicketsLimit and without showing its snackbar. Example: with a limit of 4, 3
            // adults and 1 car, adding an adult gives 3+0+1+0+0+1 = 5 > 4, so the snackbar shows
            // and nothing changes.
            if (newValue < 0 || !VerifyTicketsLimit(increment))
            {
                return;
            }

            switch (ticketType)
            {
                case TicketType.Adult:
                    if (isBonus)
                    {
                        BonusAdultCounter = newValue;
                    }
                    else
                    {
                        AdultCounter = newValue;
                    }
                    break;
                case TicketType.Child:
                    if (!isBonus)
                    {
                        ChildCounter = newValue;
                    }
                    break;
                case TicketType.Car:
                    if (isBonus)
                    {
                        BonusCarCounter = newValue;
                    }
                    else
                    {
                        CarCounter = newValue;
                    }
                    break;
                case TicketType.CarAdditional:
                    if (isBonus)
                    {
                        BonusCarAdditionalCounter = newValue;
                    }
                    else
                    {
                        CarAdditionalCounter = newValue;
                    }
                    break;
                case TicketType.CarBerth:
                    if (isBonus)
                    {
                        BonusCarBerthCounter = newValue;
                    }
                    else
                    {
                        CarBerthCounter = newValue;
                    }
                    break;
            }  

            ChangeCanExecuteNextCommand();
        }

        private void ChangeCanExecuteNextCommand() => ((ActionCommand) NextCommand).NotifyCanExecuteChanged();


        /// <summary>
        /// Compares the current total plus the pending increment with MaxTicketsLimit. When the
        /// check fails, it shows the limit snackbar as a side effect.
        /// </summary>
        private bool VerifyTicketsLimit(int increment = 0)
        {
            var res = ResultAdultCounter + ResultChildCounter +
                      ResultCarCounter + ResultCarAdditionalCounter + ResultCarBerthCounter + increment <=
                MaxTicketsLimit;
            if (!res)
            {
                ShowTicketsLimitation();
            }

            return res;
        }

        private void ShowTicketsLimitation()
        {
            // Picks the bonus or regular limit text and fills in the active limit.
            var message = string.Format(IsBonusCardUsed
                    ? StringResources.PurchaseTickets_BonusTicketsLimitationPopup
                    : StringResources.PurchaseTickets_TicketsLimitationPopup,
                MaxTicketsLimit);
            SnackbarService.ShowSnackbar(message, App.MainRedColor, _nextButtonHeight, true, 4500);
        }

        /// <summary>
        /// Returns true only when the server answers with an order that has at least one ticket. On
        /// every other outcome it shows an alert where one applies, hides the loading overlay,
        /// clears the busy state and returns false.
        /// </summary>
        private async Task<bool> CreateOrder()
        {
            // Checked before the busy state and overlay are set, so this early exit has nothing to
            // undo.
            if (!SessionHelper.CanBookSeats(Session))
            {
                await ShowAlert(StringResources.PurchaseTimer_YouCannotBuyTicketsOnline);
                return false;
            }

            UpdateBusyState(true);
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading(string.Empty, Acr.UserDialogs.MaskType.Black);

            string errorMessage = null;
            
            try
            {
                if (!_isOrderInit)
                {
                    await OrderService.CreateNewOrder(GetCinemaIdFromInternalSessionId(Session), true);
                    _isOrderInit = true;
                }
                	   
                // Adult and child counts are sent, cars, extra persons and berths counted as seats,
                // with an empty seat list, because the server assigns the tickets itself.
                var orderTicketsRequestData = new OrderTicketsRequestData
                {
                    IsBonusCard = IsBonusCardUsed,
                    NumberOfSeats = ResultAdultCounter + ResultCarCounter + ResultCarAdditionalCounter + ResultCarBerthCounter,
                    NumberOfChildSeats = ResultChildCounter,
                    Seats = new List<SeatPosition>(),
                };

                
                // Uses the order created above, or the one created by an earlier call on this
                // instance.
                var result = await ApiService.SelectSeats(OrderService.CurrentOrderId, Session.SessionId, orderTicketsRequestData);

                var order = result.Order;
                errorMessage = result.ErrorMessage;

                
                // The success path hides the overlay and clears the busy state itself, because it
                // returns before the shared cleanup below.
                if (order?.Tickets != null && (order.Tickets.Count > 0))
                {
                    // Tickets sharing a ticket type code form one group. For example, codes A, A,
                    // C give two groups, of two tickets and one ticket.
                    TicketGroupsCollection = order.Tickets
                        .GroupBy(it => it.TicketDetails.TicketTypeCode)
                        .Select(it => new TicketGroup(it.ToList(), CurrencyFormatter.Instance.FormatPriceInCents)).ToList();
                    // Stored in cents, as received from the order.
                    TotalPrice = order.PriceInCents;
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    UpdateBusyState(false);
                    return true;

                }
            }
            catch (ApiException e)
            {

                // A sale-time-closed error for allocated seating gets its own alert. Every other
                // ApiException goes to HandleApiException as an alert.
                if (e?.ApiError is ApiError apiError
                    && apiError.ErrorType == ErrorType.AllocatedSeating
                    && apiError.ErrorCode == ErrorCode.SaleTimeClosed)
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    await ShowAlert(StringResources.PurchaseTimer_SelectionIsOver, StringResources.PurchaseTimer_Timer);
                }
                else
                {
                    HandleApiException(e, ErrorViewType.Alert);
                }
            }

            // Reached when the order came back without tickets or an ApiException was caught.
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();

            
            // errorMessage is set only when SelectSeats returned normally, so after a caught
            // exception it is still null and no second alert appears.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                await ShowAlert(errorMessage, StringResources.Common_ErrorTitle);
            }

            UpdateBusyState(false);
            return false;
        }

        private void GoBackToSessionDetails()
        {
            // Takes this page out of the navigation stack before popping, and the pop carries
            // ReverseInitNavigationParameters back to the previous page.
            CoreMethods.RemoveFromNavigation<PurchaseTicketsViewModel>();
            CoreMethods?.PopPageModel(new ReverseInitNavigationParameters());
        }

        private string GetCinemaIdFromInternalSessionId(Session session)
        {
            // The cinema id is the text before the first '-' in Session.Id. For example, "12-345"
            // gives "12", and an id without '-' is returned whole.
            return session.Id.Split('-').First();
        }

        /// <summary>
        /// Ticket kinds that AddTicketCounter maps onto the counter pairs.
        /// </summary>
        private enum TicketType
        {
            Adult,
            Child,
            Car,
            CarAdditional,
            CarBerth
        };

        /// <summary>
        /// If online booking is not possible, it shows an alert and pops back. Otherwise drive-in
        /// sessions go through CreateOrder to checkout, and allocated-seating sessions go straight
        /// to the seat plan.
        /// </summary>
        private async Task ShowSeatPlan()
        {
            if (!SessionHelper.CanBookSeats(Session))
            {
                await DialogsService.AlertAsync(StringResources.PurchaseTimer_YouCannotBuyTicketsOnline);
                await CoreMethods.PopPageModel(new ReverseInitNavigationParameters());
                return;
            }

            var isDriveInCinema = IsDriveInCinema;
            if (isDriveInCinema)
            {
                // While busy, CreateOrder is skipped and checkout receives whatever
                // TicketGroupsCollection and TotalPrice already hold. A failed order removes this
                // page and returns to the session details.
                if(!IsBusy){
                    if(!await CreateOrder())
                    {
                        GoBackToSessionDetails();
                        return;
                    }
                }

                var checkoutParameters = new CheckoutParameters
                {
                    SessionDetails = Data,
                    IsBonusCardUsed = IsBonusCardUsed,
                    TicketGroupsCollection = TicketGroupsCollection,
                    TotalPrice = TotalPrice
                };

                await CoreMethods.PushPageModel<CheckoutViewModel>(checkoutParameters);

            }
            else
            {
                // No order is created on this path. The seat plan receives the session details,
                // the card flag and only the adult and child counts.
                var sessionOrderParameters = new SessionOrderParameters
                {
                    SessionDetails = Data,
                    IsBonusCardUsed = IsBonusCardUsed,
                    AdultSeatsCount = ResultAdultCounter,
                    ChildSeatsCount = ResultChildCounter,
                }; 

                await CoreMethods.PushPageModel<SeatPlanViewModel>(sessionOrderParameters);
            }
        }
    }
}
