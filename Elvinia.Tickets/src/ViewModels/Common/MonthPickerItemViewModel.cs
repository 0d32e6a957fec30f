/*
 * Month entry for a picker. Built from a date, it shows the current-culture month name and formats
 * as month plus four-digit year; built from text, it behaves like a plain picker item.
 */
using System;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class MonthPickerItemViewModel : PickerItemViewModel
    {
        #region Properties

        public DateTime? Date { get; }

        #endregion



        #region Constructor

        public MonthPickerItemViewModel(DateTime date) : base(date.ToString("MMMM"))
        {
            Date = date;
        }

        public MonthPickerItemViewModel(string text) : base(text) { }

        #endregion



        #region Methods

        public override string ToString()
        {
            if (!Date.HasValue) return Text;

            return Date.Value.ToString("MMMM yyyy");
        }

        #endregion
    }
}
