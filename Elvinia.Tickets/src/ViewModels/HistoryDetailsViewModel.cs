/*
 * Shows the details of a single history entry on its own screen. Init casts the navigation
 * parameter to a HistoryItem and assigns it through the HistoryItem property. When that assignment
 * changes the value, InitHistoryItem builds the payment summary and raises change notifications
 * for every derived property. The display values are recomputed from the stored item on each read.
 * The Is...Visible flags decide, from the item type and whether a value is present, which rows the
 * screen shows. With no item, the values fall back to null, 0 or default, and every flag is false,
 * because lifted comparisons against a null Type are false.
 */
using BaseTools.Core.Utility;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.ViewModels.Common;
using System;
using System.Linq;

namespace Elvinia.Tickets.ViewModels
{
    public class HistoryDetailsViewModel : ViewModelBase
    {
        /// <summary>
        /// Assign only through the HistoryItem setter, so that InitHistoryItem runs and the bound
        /// properties get refreshed.
        /// </summary>
        private HistoryItem _historyItem;

        protected HistoryItem HistoryItem
        {
            get => _historyItem;
            set
            {
                // The refresh runs only when SetProperty reports a change. Assigning the same
                // instance again leaves PaymentMethods as it was and raises no notifications.
                if (SetProperty(ref _historyItem, value))
                {
                    InitHistoryItem();
                }
            }
        }

        public HistoryItemType? Type => HistoryItem?.Type;
        public string TypeName => Type.HasValue ? HistoryTypeHelper.GetName(Type.Value) : null;
        /// <summary>
        /// Without an item this is default(DateTime), not null, so the screen cannot tell "no date"
        /// from the minimum date.
        /// </summary>
        public DateTime TransactionDate => HistoryItem?.TransactionDate.DateTime ?? default;
        public string Cinema => HistoryItem?.CinemaName;
        public string Movie => HistoryItem?.MovieName;

        public DateTime? SessionDate
        {
            get
            {
                // Only the first line item supplies the session date. The result is null when
                // there is no item, no LineItems, or an empty list.
                var lineItem = HistoryItem?.LineItems?.FirstOrDefault();
                return lineItem?.SessionDate.DateTime;
            }
        }

        public string ItemName => HistoryItem?.ItemName;
        public int? TicketsCount => HistoryItem?.Quantity;
        /// <summary>
        /// When there is no item, the formatter is given 0, so Price is still a formatted string.
        /// </summary>
        public string Price => CurrencyFormatter.Instance.FormatPrice(HistoryItem?.BoxOfficeValue ?? 0);
        public int? Credit => HistoryItem?.Credit;
        /// <summary>
        /// Binary minus binds tighter than ??, so the whole difference falls back to 0 when the
        /// item (or either operand) is null. For example, earned 120 and redeemed 50 gives 70.
        /// </summary>
        public int Points => HistoryItem?.PointsEarned - HistoryItem?.PointsRedeemed ?? 0;
        public int StatusPoints => HistoryItem?.StatusPointsEarned - HistoryItem?.StatusPointsRedeemed ?? 0;
        /// <summary>
        /// This is a plain auto-property with no notification of its own. InitHistoryItem raises
        /// its change by hand after rebuilding it.
        /// </summary>
        public string PaymentMethods { get; set; }
        /// <summary>
        /// Each flag needs both a matching type and a non-empty value. With a null Type, every ==
        /// comparison is false, so the flag is false.
        /// </summary>
        public bool IsCinemaVisible => (Type == HistoryItemType.Sale || Type == HistoryItemType.Top_Up || Type == HistoryItemType.Voucher || Type == HistoryItemType.Credit || Type == HistoryItemType.Redeem) && !string.IsNullOrEmpty(Cinema);
        public bool IsMovieVisible => (Type == HistoryItemType.Sale || Type == HistoryItemType.Top_Up || Type == HistoryItemType.Redeem) && !string.IsNullOrEmpty(Movie);
        public bool IsSessionDateVisible => (Type == HistoryItemType.Sale || Type == HistoryItemType.Top_Up || Type == HistoryItemType.Redeem) && SessionDate.HasValue;
        public bool IsItemNameVisible => (Type == HistoryItemType.Voucher || Type == HistoryItemType.Credit || Type == HistoryItemType.Redeem || Type == HistoryItemType.Adjustment) && !string.IsNullOrEmpty(ItemName);
        public bool IsTicketsCountVisible => (Type == HistoryItemType.Sale || Type == HistoryItemType.Top_Up) && TicketsCount.HasValue;
        public bool IsPriceVisible => Type == HistoryItemType.Sale || Type == HistoryItemType.Top_Up || Type == HistoryItemType.Voucher;
        public bool IsCreditVisible => Type == HistoryItemType.Credit && Credit.HasValue;
        /// <summary>
        /// The test is != 0 rather than &gt; 0, so a negative net (more redeemed than earned) still
        /// shows the row.
        /// </summary>
        public bool IsPointsVisible => ( Type == HistoryItemType.Sale || Type == HistoryItemType.Top_Up || Type == HistoryItemType.Voucher || Type == HistoryItemType.Redeem || Type == HistoryItemType.Expiration || Type == HistoryItemType.Refund || Type == HistoryItemType.Adjustment ) && Points != 0;
        public bool IsStatusPointsVisible => (Type == HistoryItemType.Sale || Type == HistoryItemType.Top_Up || Type == HistoryItemType.Redeem || Type == HistoryItemType.Expiration || Type == HistoryItemType.Refund) && StatusPoints != 0;
        public bool IsPaymentMethodsVisible => ( Type == HistoryItemType.Sale || Type == HistoryItemType.Voucher ) && !string.IsNullOrEmpty(PaymentMethods);

        public override void Init(object initData)
        {
            base.Init(initData);

            // A non-HistoryItem parameter throws InvalidCastException here. A null parameter is
            // accepted and leaves every value at its fallback.
            HistoryItem = (HistoryItem)initData;
        }

        private void InitHistoryItem()
        {
            // Keeps payments with a positive cent amount and a tender category, and formats each
            // as "Category: price" from PaymentAmount before joining them with ToCommaString. If
            // PaymentInfo is null, PaymentMethods becomes null and its row is hidden.
            PaymentMethods = HistoryItem?.PaymentInfo?
                .Where(p => p.PaymentAmountInCents > 0 && !string.IsNullOrEmpty(p.TenderCategory))
                .Select(p => $"{p.TenderCategory}: {CurrencyFormatter.Instance.FormatPrice(p.PaymentAmount)}")
                .ToCommaString();

            // Each of these getters reads HistoryItem, so each must be notified here. A new
            // derived property needs its own line or the view will keep its old value.
            OnPropertyChanged(nameof(Type));
            OnPropertyChanged(nameof(TypeName));
            OnPropertyChanged(nameof(TransactionDate));
            OnPropertyChanged(nameof(Cinema));
            OnPropertyChanged(nameof(Movie));
            OnPropertyChanged(nameof(SessionDate));
            OnPropertyChanged(nameof(ItemName));
            OnPropertyChanged(nameof(TicketsCount));
            OnPropertyChanged(nameof(Price));
            OnPropertyChanged(nameof(Credit));
            OnPropertyChanged(nameof(Points));
            OnPropertyChanged(nameof(StatusPoints));
            OnPropertyChanged(nameof(PaymentMethods));

            // The visibility flags depend on Type and on the values above, so they are re-raised
            // as well. Otherwise rows would keep the visibility they had for the previous item.
            OnPropertyChanged(nameof(IsCinemaVisible));
            OnPropertyChanged(nameof(IsMovieVisible));
            OnPropertyChanged(nameof(IsSessionDateVisible));
            OnPropertyChanged(nameof(IsItemNameVisible));
            OnPropertyChanged(nameof(IsTicketsCountVisible));
            OnPropertyChanged(nameof(IsPriceVisible));
            OnPropertyChanged(nameof(IsCreditVisible));
            OnPropertyChanged(nameof(IsPointsVisible));
            OnPropertyChanged(nameof(IsStatusPointsVisible));
            OnPropertyChanged(nameof(IsPaymentMethodsVisible));
        }
    }
}
