using System;
using System.Globalization;
using Elvinia.Tickets.Helpers;
using Xamarin.Forms;

namespace Elvinia.Tickets.Converters
{
    /// <summary>
    /// A DateTime or DateTimeOffset as a date string by Functions.ToDateString ("Today" and
    /// "Tomorrow" for those days); ConverterParameter may give the format, "d" by default. Null
    /// and other values show as empty.
    /// </summary>
    public class DateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var format = parameter as string ?? "d";
            switch (value)
            {
                case DateTime date:
                    return date.ToDateString(format);
                case DateTimeOffset date:
                    return date.ToDateString(format);
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
