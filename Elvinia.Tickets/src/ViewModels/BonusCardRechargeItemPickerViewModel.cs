/*
 * Shows a bonus card recharge item as a picker row whose text is its price formatted from cents.
 * The item is kept as the row's associated data and also as a typed property.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels
{
    /// <summary>
    /// A recharge amount in the picker, shown as its price.
    /// </summary>
    public class BonusCardRechargeItemPickerViewModel : PickerItemViewModel
    {
        public BonusCardRechargeItemPickerViewModel(BonusCardRechargeItem bonusCardRechargeItem)
            : base(CurrencyFormatter.Instance.FormatPriceInCents(bonusCardRechargeItem.PriceInCents), bonusCardRechargeItem)
        {
            BonusCardRechargeItem = bonusCardRechargeItem;
        }

        public BonusCardRechargeItem BonusCardRechargeItem { get; }
    }
}
