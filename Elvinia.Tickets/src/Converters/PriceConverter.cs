using System;
using System.Globalization;
using Elvinia.Tickets.Helpers;
using Xamarin.Forms;

namespace Elvinia.Tickets.Converters
{
    /// <summary>
    /// A number (int, float, double or decimal) as a price by CurrencyFormatter; null as empty.
    /// </summary>
    public class PriceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? string.Empty : CurrencyFormatter.Instance.FormatPrice(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
