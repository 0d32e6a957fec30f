using System;
using System.Globalization;
using Xamarin.Forms;

namespace Elvinia.Tickets.Converters
{
    /// <summary>
    /// Shows a placeholder ("-", or the ConverterParameter) for null and for empty or blank text;
    /// any other value passes through.
    /// </summary>
    public class EmptyStringPlaceholderConverter : IValueConverter
    {
        public const string DefaultPlaceholder = "-";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrWhiteSpace(value?.ToString()) ? parameter as string ?? DefaultPlaceholder : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
