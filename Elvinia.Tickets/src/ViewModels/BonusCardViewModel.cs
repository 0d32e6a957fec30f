/*
 * Loads the user's bonus balance, loyalty rewards and recharge options in one request through its
 * item base class, then exposes card details, point and ticket expiry texts and reward view models
 * for binding. PerformRequest fills the reward and recharge lists as fields and returns the
 * balance, which becomes Data; OnDataChanged then raises change notifications for the derived
 * properties, which read Data and raise none of their own. Commands navigate to the recharge and
 * info pages, show a card popup, or export a wallet pass. Returning from a page that asks for a
 * reload resets and reloads everything.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AppleWallet;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.Views.Controls;
using FreshMvvm;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using StringResources = Elvinia.Tickets.Resources.StringResources;
using PKPassWrapper = AppleWallet.PKPassWrapper;
using BonusCardRechargeViewModel = Elvinia.Tickets.ViewModels.BonusCardRechargeViewModel;
using InfoBonusCardViewModel = Elvinia.Tickets.ViewModels.Info.InfoBonusCardViewModel;

namespace Elvinia.Tickets.ViewModels
{
    public class BonusCardViewModel : ItemViewModel<BonusBalance>
    {
        /// <summary>
        /// These three static fields are shared by all instances: the pluralizers are rebuilt only
        /// when the current UI culture differs from the one they were built for.
        /// </summary>
        private static CultureInfo _localization;
        private static Pluralizator _expirationPointsTextProvider;
        private static Pluralizator _expirationTicketsTextProvider;

        protected readonly IAccountService AccountService;
        protected readonly IElviniaDataService DataService;

        private List<LoyaltyRewardViewModel> _loyaltyRewardsCollection;
        /// <summary>
        /// Filled during PerformRequest, with an empty list when fetching fails, and passed on to
        /// the recharge page.
        /// </summary>
        private List<BonusCardRechargeItem> _bonusCardRechargeItemsCollection;

        public BonusCardViewModel(IAccountService accountService, IElviniaDataService dataService)
        {
            AccountService = accountService;
            DataService = dataService;

            InitExpirationCountMessages();
            RechargeBonusCardCommand = new ActionCommand(RechargeBonusCard);
            ExportToWalletCommand = new ActionCommand(ExportToWalletTickets);
            ReadMoreCommand = new ActionCommand(ReadMore);
            ShowBonusCardPopupCommand = new ActionCommand(ShowBonusCardPopup);
        }

        public ActionCommand RechargeBonusCardCommand { get; }

        public ActionCommand ExportToWalletCommand { get; }

        public ActionCommand ReadMoreCommand { get; }

        public ActionCommand ShowBonusCardPopupCommand { get; }

        public BonusCardType BonusCardType => Data?.CardType ?? BonusCardType.None;

        public bool IsBonusCardActive => BonusCardType != BonusCardType.None;

        /// <summary>
        /// Only individual and family cards carry a money balance; any other card type does not.
        /// </summary>
        public bool HasBalance => BonusCardType == BonusCardType.IndividualCard  || BonusCardType == BonusCardType.FamilyCard;

        /// <summary>
        /// Also requires PassKit support as reported by the wallet wrapper, so export is offered
        /// only where the wrapper reports it available.
        /// </summary>
        public bool CanExportToWallet => IsBonusCardActive && PKPassWrapper.IsPassKitAvailable;

        public bool IsFamilyFilmClubCard => BonusCardType == BonusCardType.FamilyFilmClubCard;

        public int FreeTicketsCount => Data?.FreeTickets ?? 0;

        public int BonusPointsTotal => Data?.BonusPoints ?? 0;

        public int BonusPointsToExpire => Data?.BonusPointsToExpire ?? 0;

        public string BonusPointsExpiration
        {
            get
            {
                var expireDate = Data?.BonusPointsExpiry ?? default(System.DateTime);
                // The count is turned into text by the pluralizer built from singular and plural
                // resources; with no Data the count is 0 and the date is default(DateTime).
                var pointsToExpireCount = _expirationPointsTextProvider.CreateStringFromValue(BonusPointsToExpire, CultureInfo.CurrentUICulture);

                return string.Format(StringResources.BonusCard_WillExpiredAt, pointsToExpireCount, expireDate);
            }
        }

        /// <summary>
        /// Formats the current black status and its total, in that order, each 0 when Data is null.
        /// </summary>
        public string Blackstatus => string.Format(StringResources.BonusCard_BlackstatusCount, Data?.BlackStatus ?? 0, Data?.BlackStatusTotal ?? 0);

        public int BlackStatusTicketsToExpire => Data?.BlackStatusToExpire ?? 0;

        public string TicketsExpiration
        {
            get
            {
                var expireDate = Data?.BlackStatusExpiry ?? default(System.DateTime);
                var ticketsToExpireCount = _expirationTicketsTextProvider.CreateStringFromValue(BlackStatusTicketsToExpire, CultureInfo.CurrentUICulture);

                return string.Format(StringResources.BlackStatus_WillExpiredAt, ticketsToExpireCount, expireDate);
            }
        }
        
        public string MoviePointCardNumber => Data?.MoviePointCardNumber;

        public string UnlimitedCardNumber => Data?.UnlimitedCardNumber;

        /// <summary>
        /// True when there is an active bonus card or either the movie point or the unlimited card
        /// number is non-empty.
        /// </summary>
        public bool HasHorizontalSeparator => IsBonusCardActive || !string.IsNullOrEmpty(MoviePointCardNumber) || !string.IsNullOrEmpty(UnlimitedCardNumber);

        public string BonusCardNumber => Data?.CardNumber.ToFormattedCardNumber();

        public System.DateTime BonusCardExpiryDate => Data?.BonusCardExpiryDate ?? default(System.DateTime);

        public float BonusCardBalance => Data?.CardBalance ?? 0;

        public string ExportToWalletTitle
        {
            get
            {
                return Device.RuntimePlatform == Device.iOS
                    ? StringResources.BonusCard_ExportToAppleWallet
                    : StringResources.BonusCard_ExportToWallet;
            }
        }

        public List<LoyaltyRewardViewModel> LoyaltyRewardsCollection
        {
            get => _loyaltyRewardsCollection;
            set => SetProperty(ref _loyaltyRewardsCollection, value);
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            // Only a return carrying NeedReloadData triggers a reload; Reset is called before
            // LoadData starts a new request.
            if (returnedData is ReverseInitNavigationParameters reverseInitNavigationParameters && reverseInitNavigationParameters.NeedReloadData)
            {
                Reset();
                LoadData();
            }
        }

        public override async Task<BonusBalance> PerformRequest(RequestSettings request)
        {
            var bonusBalance = await AccountService.GetBonusBalance();

            // A missing balance counts as zero points and an inactive card when building the
            // rewards.
            var bonusPoints = bonusBalance?.BonusPoints ?? 0;
            var isBonusCardActive = (bonusBalance?.CardType ?? BonusCardType.None) != BonusCardType.None;

            var loyaltyRewards = await DataService.GetLoyaltyRewards();
            // Assigned to the field without notification; OnDataChanged raises
            // LoyaltyRewardsCollection together with the other properties.
            _loyaltyRewardsCollection = loyaltyRewards.Select(it => new LoyaltyRewardViewModel(it, bonusPoints, isBonusCardActive)).ToList();

            // Awaited after the balance and rewards, so the three requests run one after another;
            // a recharge fetch failure does not fail the whole request.
            _bonusCardRechargeItemsCollection = await GetBonusCardRechargeItems();

            return bonusBalance;
        }

        protected override void OnDataChanged()
        {
            base.OnDataChanged();

            // These properties only read Data and raise no notification themselves, so each is
            // raised here; a new property computed from Data needs its own line.
            OnPropertyChanged(nameof(IsBonusCardActive));
            OnPropertyChanged(nameof(HasBalance));
            OnPropertyChanged(nameof(CanExportToWallet));
            OnPropertyChanged(nameof(IsFamilyFilmClubCard));
            OnPropertyChanged(nameof(MoviePointCardNumber));
            OnPropertyChanged(nameof(UnlimitedCardNumber));
            OnPropertyChanged(nameof(HasHorizontalSeparator));

            OnPropertyChanged(nameof(FreeTicketsCount));
            OnPropertyChanged(nameof(BonusPointsTotal));
            OnPropertyChanged(nameof(BonusPointsToExpire));
            OnPropertyChanged(nameof(BonusPointsExpiration));
            OnPropertyChanged(nameof(Blackstatus));
            OnPropertyChanged(nameof(BlackStatusTicketsToExpire));
            OnPropertyChanged(nameof(TicketsExpiration));
            OnPropertyChanged(nameof(BonusCardType));
            OnPropertyChanged(nameof(BonusCardNumber));
            OnPropertyChanged(nameof(BonusCardExpiryDate));
            OnPropertyChanged(nameof(BonusCardBalance));
            OnPropertyChanged(nameof(LoyaltyRewardsCollection));
        }

        private static void InitExpirationCountMessages()
        {
            var currentCultureInfo = CultureInfo.CurrentUICulture;
            // Compared with !=, which for CultureInfo is a reference comparison; on the first call
            // the field is null, so both pluralizers are built.
            if (_localization != currentCultureInfo)
            {
                _expirationPointsTextProvider = new Pluralizator(StringResources.BonusCard_PointsSingluar, StringResources.BonusCard_PointsPlural);
                _expirationTicketsTextProvider = new Pluralizator(StringResources.BonusCard_TicketsSingluar, StringResources.BonusCard_TicketsPlural);
                _localization = currentCultureInfo;
            }
        }

        private async Task<List<BonusCardRechargeItem>> GetBonusCardRechargeItems()
        {
            var bonusCardRechargeItems = new List<BonusCardRechargeItem>();

            try
            {
                // Any exception is swallowed and the empty list kept, which later makes the
                // recharge command show the not-possible alert.
                bonusCardRechargeItems = await AccountService.GetBonusCardRechargeItems();
            }
            catch
            {
                //ignore
            }

            return bonusCardRechargeItems;
        }

        private async Task RechargeBonusCard()
        {
            // Empty or missing options mean recharging cannot proceed, so an alert is shown
            // instead of navigating.
            if (_bonusCardRechargeItemsCollection == null || _bonusCardRechargeItemsCollection.Count == 0)
            {
                await DialogsService.AlertAsync(StringResources.BonusCard_RechargingNotPossible);
                return;
            }

            // Hands over the current balance and recharge items; the recharge page reads card
            // details from the balance and builds its picker from the items.
            var rechargeBonusCardParameters = new RechargeBonusCardParameters
            {
                BonusBalance = Data,
                BonusCardRechargeItemsCollection = _bonusCardRechargeItemsCollection
            };

            await CoreMethods.PushPageModel<BonusCardRechargeViewModel>(rechargeBonusCardParameters);
        }

        private async Task ExportToWalletTickets()
        {
            try
            {
                DialogsService.ShowLoading(maskType: MaskType.Clear);
                PKPassWrapper wallet = await AccountService.LoadBonusCardWalletPackage();
                // Hidden on success before the wallet is touched; the ApiException path also hides
                // it.
                DialogsService.HideLoading();

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS an existing pass is replaced and a success alert shown, otherwise the
                    // pass is added; other platforms always add.
                    if (wallet.ContainsInLibrary())
                    {
                        wallet.Replace();
                        await DialogsService.AlertAsync(StringResources.BonusCard_BonusCardUpdatedInWallet, StringResources.Common_SuccessTitle);
                    }
                    else
                    {
                        wallet.AddToLibrary();
                    }
                }
                else
                {
                    wallet.AddToLibrary();
                }
            }
            catch (ApiException apiEx)
            {
                DialogsService.HideLoading();

                // Errors are reported only while this view model is active, so a user who has
                // navigated away sees no dialog.
                if (IsViewModelActive)
                {
                    HandleApiException(apiEx);
                }
            }
            catch
            {
                if (!IsViewModelActive)
                {
                    return;
                }

                DialogsService.HideLoading();

                // Failures other than ApiException get a platform-specific error message.
                string message = Device.RuntimePlatform == Device.iOS
                    ? StringResources.BonusCard_ExportToAppleWalletError
                    : StringResources.BonusCard_ExportToWalletApplicationError;

                await DialogsService.AlertAsync(message, StringResources.Common_ErrorTitle);
            }
        }

        private async Task ReadMore()
        {
            await CoreMethods.PushPageModel<InfoBonusCardViewModel>(true);
        }

        private async Task ShowBonusCardPopup()
        {
            // No popup opens when there is no bonus card type.
            if (BonusCardType != BonusCardType.None)
            {
                await PopupNavigation.Instance.PushAsync(new BonusCardPopup());
            }
        }
    }
}
