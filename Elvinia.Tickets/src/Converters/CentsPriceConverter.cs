using System;
using System.Globalization;
using Elvinia.Tickets.Helpers;
using Xamarin.Forms;

namespace Elvinia.Tickets.Converters
{
    /// <summary>
    /// A whole number of cents as a price by CurrencyFormatter (1250 shows as 12.50); null as empty.
    /// </summary>
    public class CentsPriceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? string.Empty : CurrencyFormatter.Instance.FormatPriceInCents(System.Convert.ToInt32(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
