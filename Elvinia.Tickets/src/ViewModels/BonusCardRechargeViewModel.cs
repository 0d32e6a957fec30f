/*
 * Shows the recharge options passed in by navigation, preselects the first, and on command asks
 * the account service to start a recharge for the selected item, then opens the payment page with
 * the returned order data. Setting RechargeBonusCardParameters, normally done by Init, rebuilds
 * the picker list, and the card properties here read from those parameters, so they need them set
 * first. A busy flag keeps a second tap from starting another request while one runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels
{
    public class BonusCardRechargeViewModel : ViewModelBase
    {
        private readonly IAccountService AccountService;
        /// <summary>
        /// Also supplies the BonusBalance that every card property below reads; those properties
        /// raise no change notification of their own.
        /// </summary>
        private RechargeBonusCardParameters _rechargeBonusCardParameters;
        private List<BonusCardRechargeItemPickerViewModel> _bonusCardRechargeItemsCollection;
        private BonusCardRechargeItemPickerViewModel _selectedBonusCardRechargeItem;

        public BonusCardRechargeViewModel(IAccountService accountService)
        {
            AccountService = accountService;
            RechargeBonusCardCommand = new ActionCommand(RechargeBonusCard);
        }

        public ActionCommand RechargeBonusCardCommand { get; }
        
        public RechargeBonusCardParameters RechargeBonusCardParameters
        {
            get => _rechargeBonusCardParameters;
            set
            {
                if (SetProperty(ref _rechargeBonusCardParameters, value))
                {
                    // Runs only when SetProperty reports a new value, so assigning the same
                    // parameters object again keeps the current selection.
                    InitRechargeBonusCardData();
                }
            }
        }

        public List<BonusCardRechargeItemPickerViewModel> BonusCardRechargeItemsCollection
        {
            get => _bonusCardRechargeItemsCollection;
            set => SetProperty(ref _bonusCardRechargeItemsCollection, value);
        }

        public BonusCardRechargeItemPickerViewModel SelectedBonusCardRechargeItem
        {
            get => _selectedBonusCardRechargeItem;
            set
            {
                if (SetProperty(ref _selectedBonusCardRechargeItem, value))
                {
                    // The displayed amount is the selected item's Text, so bindings on it refresh
                    // with the selection.
                    OnPropertyChanged(nameof(BonusCardRechargeAmount));
                }
            }
        }

        public string BonusCardRechargeAmount => SelectedBonusCardRechargeItem?.Text;

        public BonusBalance BonusBalance => RechargeBonusCardParameters.BonusBalance;

        public BonusCardType BonusCardType => BonusBalance?.CardType ?? BonusCardType.None;

        public string BonusCardNumber => BonusBalance?.CardNumber.ToFormattedCardNumber();

        public System.DateTime BonusCardExpiryDate => BonusBalance?.BonusCardExpiryDate ?? default(System.DateTime);

        public float BonusCardBalance => BonusBalance?.CardBalance ?? 0;

        public override void Init(object initData)
        {
            RechargeBonusCardParameters = initData as RechargeBonusCardParameters;

            base.Init(initData);
        }

        private void InitRechargeBonusCardData()
        {
            // Wraps each recharge item in a picker view model; an empty source list gives an empty
            // picker and, through FirstOrDefault, a null selection and a null amount.
            var bonusCardRechargeItemsCollection = RechargeBonusCardParameters.BonusCardRechargeItemsCollection.Select(it => new BonusCardRechargeItemPickerViewModel(it)).ToList();
            BonusCardRechargeItemsCollection = bonusCardRechargeItemsCollection;

            SelectedBonusCardRechargeItem = bonusCardRechargeItemsCollection.FirstOrDefault();
        }

        private async Task RechargeBonusCard()
        {
            if (IsBusy)
                return;

            // Set before any await so a repeated command invocation returns at the IsBusy check
            // above.
            UpdateBusyState(true);

            DialogsService.ShowLoading(maskType: MaskType.Clear);

            try
            {
                // Throws a NullReferenceException when nothing is selected; only ApiException is
                // handled below, so any other exception clears the busy state and escapes.
                var bonusCardRechargeItem = SelectedBonusCardRechargeItem.BonusCardRechargeItem;

                var paymentInitData = await AccountService.RechargeBonusCard(bonusCardRechargeItem.Id);

                // TotalPrice comes from the locally selected item's PriceInCents, while order id,
                // page URL, restrictions and status ping settings come from the server response.
                var paymentParameters = new PaymentParameters
                {
                    PaymentType = PaymentType.GeneralPayment,
                    OrderId = paymentInitData.OrderId,
                    PaymentPageUrl = paymentInitData.PaymentPageUrl,
                    TotalPrice = bonusCardRechargeItem.PriceInCents,
                    Restrictions = paymentInitData.Restrictions,
                    StatusPingTimeout = paymentInitData.StatusPingTimeout,
                    StatusPingRetryCounts = paymentInitData.StatusPingRetryCounts
                };

                // Hidden before navigating so the loading mask does not stay over the payment
                // page.
                DialogsService.HideLoading();

                await CoreMethods.PushPageModel<PaymentViewModel>(paymentParameters);
            }
            catch (ApiException ex)
            {
                DialogsService.HideLoading();

                // After handling, control falls through to clear the busy state at the end, so the
                // user can retry.
                HandleApiException(ex);
            }
            catch (System.Exception)
            {
                DialogsService.HideLoading();

                // Cleared here because rethrowing skips the reset at the end of the method.
                UpdateBusyState(false);

                throw;
            }

            UpdateBusyState(false);
        }
    }
}
