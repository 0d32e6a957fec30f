/*
 * Shows an order summary as caption/value rows rebuilt from scratch whenever any of its bindable
 * properties changes. Every property is created through Create, which wires the change to
 * ScheduleUpdate. ScheduleUpdate coalesces a burst of changes into one Update posted to the main
 * thread, and Update clears the rows and adds hall, row, seats, optional bonus credit, one row per
 * ticket group and the total, in that order.
 */
using System.Collections.Generic;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// Summary of an order: hall, row, seats, the bonus card credit when it pays (red when too
    /// low), a line per ticket group and the total price (TotalPrice is in cents).
    /// </summary>
    public class CheckoutInformationView : ContentView
    {
        /// <summary>
        /// Strings without a default start as null; the rows then show empty values.
        /// </summary>
        public static readonly BindableProperty HallProperty = Create(nameof(Hall), typeof(string));
        public static readonly BindableProperty HallDescriptionProperty = Create(nameof(HallDescription), typeof(string));
        public static readonly BindableProperty RowProperty = Create(nameof(Row), typeof(string));
        public static readonly BindableProperty SeatsRangeProperty = Create(nameof(SeatsRange), typeof(string));
        public static readonly BindableProperty SeatsCountProperty = Create(nameof(SeatsCount), typeof(int), 0);
        /// <summary>
        /// In cents, unlike BonusCardBalance, which is formatted as an amount as is.
        /// </summary>
        public static readonly BindableProperty TotalPriceProperty = Create(nameof(TotalPrice), typeof(int), 0);
        public static readonly BindableProperty BonusCardBalanceProperty = Create(nameof(BonusCardBalance), typeof(decimal), 0m);
        /// <summary>
        /// Defaults to true so the credit row is not red until told otherwise.
        /// </summary>
        public static readonly BindableProperty HasEnoughBonusBalanceProperty = Create(nameof(HasEnoughBonusBalance), typeof(bool), true);
        public static readonly BindableProperty IsBonusCardUsedProperty = Create(nameof(IsBonusCardUsed), typeof(bool), false);
        public static readonly BindableProperty TicketGroupsCollectionProperty = Create(nameof(TicketGroupsCollection), typeof(IEnumerable<TicketGroup>));

        private readonly StackLayout _lines = new StackLayout { Padding = new Thickness(16, 8), Spacing = 8 };
        /// <summary>
        /// True from scheduling until the posted rebuild starts.
        /// </summary>
        private bool _isUpdateScheduled;

        public CheckoutInformationView()
        {
            Content = _lines;
            // Defaults do not raise propertyChanged, so this is what produces the first set of
            // rows.
            ScheduleUpdate();
        }

        public string Hall { get => (string)GetValue(HallProperty); set => SetValue(HallProperty, value); }
        public string HallDescription { get => (string)GetValue(HallDescriptionProperty); set => SetValue(HallDescriptionProperty, value); }
        public string Row { get => (string)GetValue(RowProperty); set => SetValue(RowProperty, value); }
        public string SeatsRange { get => (string)GetValue(SeatsRangeProperty); set => SetValue(SeatsRangeProperty, value); }
        public int SeatsCount { get => (int)GetValue(SeatsCountProperty); set => SetValue(SeatsCountProperty, value); }
        public int TotalPrice { get => (int)GetValue(TotalPriceProperty); set => SetValue(TotalPriceProperty, value); }
        public decimal BonusCardBalance { get => (decimal)GetValue(BonusCardBalanceProperty); set => SetValue(BonusCardBalanceProperty, value); }
        public bool HasEnoughBonusBalance { get => (bool)GetValue(HasEnoughBonusBalanceProperty); set => SetValue(HasEnoughBonusBalanceProperty, value); }
        public bool IsBonusCardUsed { get => (bool)GetValue(IsBonusCardUsedProperty); set => SetValue(IsBonusCardUsedProperty, value); }
        public IEnumerable<TicketGroup> TicketGroupsCollection { get => (IEnumerable<TicketGroup>)GetValue(TicketGroupsCollectionProperty); set => SetValue(TicketGroupsCollectionProperty, value); }

        /// <summary>
        /// Every property made here reschedules the rebuild on change.
        /// </summary>
        private static BindableProperty Create(string name, System.Type type, object defaultValue = null) =>
            BindableProperty.Create(name, type, typeof(CheckoutInformationView), defaultValue, propertyChanged: (b, o, n) => ((CheckoutInformationView)b).ScheduleUpdate());

        /// <summary>
        /// Rebuilds the lines once on the main thread after a batch of property changes.
        /// </summary>
        private void ScheduleUpdate()
        {
            // Setting, say, five properties in a row posts only one rebuild, which then reads all
            // five new values.
            if (_isUpdateScheduled)
                return;
            _isUpdateScheduled = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                // Cleared before Update so a property changed during the rebuild schedules a fresh
                // one instead of being dropped.
                _isUpdateScheduled = false;
                Update();
            });
        }

        private void Update()
        {
            _lines.Children.Clear();
            // With HallDescription "Hall " and Hall "3" the value is "Hall 3"; an empty
            // HallDescription leaves just "3".
            if (!string.IsNullOrEmpty(Hall))
                AddLine(StringResources.TicketDetails_HallLabel, string.IsNullOrEmpty(HallDescription) ? Hall : $"{HallDescription.Trim()} {Hall}");
            // Row and seats rows are always added, even when their values are null.
            AddLine(StringResources.Seats_Row, Row);
            // The seat caption is picked as singular or plural from SeatsCount.
            AddLine(new Pluralizator(StringResources.TicketDetails_SeatPlaceSingular, StringResources.TicketDetails_SeatPlacePlural).CreateStringFromValue(SeatsCount), SeatsRange);
            if (IsBonusCardUsed)
            {
                var credit = AddLine(StringResources.Seats_Credit, CurrencyFormatter.Instance.FormatPrice(BonusCardBalance));
                // The credit row is still shown when the balance is too low; it is only coloured
                // red.
                if (!HasEnoughBonusBalance)
                    credit.SetDynamicResource(Label.TextColorProperty, "MainRedColor");
            }
            // A null collection is treated as empty, leaving no group rows.
            foreach (var group in TicketGroupsCollection ?? new TicketGroup[0])
                AddLine(group.Description, group.GroupPrice);
            AddLine(StringResources.Seats_TotalSum, CurrencyFormatter.Instance.FormatPriceInCents(TotalPrice));
        }

        /// <summary>
        /// The value is pushed to the end of the row; the returned value label lets the caller
        /// recolour it.
        /// </summary>
        private Label AddLine(string caption, string value)
        {
            var valueLabel = new Label { Text = value, HorizontalOptions = LayoutOptions.EndAndExpand, HorizontalTextAlignment = TextAlignment.End };
            _lines.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { new Label { Text = caption }, valueLabel } });
            return valueLabel;
        }
    }
}
