/*
 * Picker entry for one date. Its base label is the hint, or else the date formatted with dddd;
 * ToString gives the hint or the date formatted with d, and Month gives the MMM form.
 */
using System;
using System.Collections.Generic;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels.List
{
    public class DatePickerItemViewModel : PickerItemViewModel
    {
        public DateTime Date { get; }
        public string Hint { get; }
        public string Month => Date.ToString("MMM");

        public DatePickerItemViewModel(DateTime date, string hint = null)
            : base(hint ?? Helpers.Functions.ToDateString(date, "dddd"))
        {
            this.Date = date;
            this.Hint = hint;
        }

        public override string ToString()
        {
            return Hint ?? Helpers.Functions.ToDateString(Date, "d");
        }
    }
}
