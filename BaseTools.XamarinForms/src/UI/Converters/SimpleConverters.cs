using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Converters
{
    /// <summary>
    /// Negates a bool, both ways (null counts as false).
    /// </summary>
    public class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }

    /// <summary>
    /// The text in upper case, by the binding's culture.
    /// </summary>
    public class TextCapitalizationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString().ToUpper(culture ?? CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Height of a list: the item count (or the bound collection's count) times the row height
    /// given as ConverterParameter.
    /// </summary>
    public class ListHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var count = value is ICollection collection ? collection.Count : System.Convert.ToDouble(value ?? 0, CultureInfo.InvariantCulture);
            return count * System.Convert.ToDouble(parameter ?? 0, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Passes the value through unchanged.
    /// </summary>
    public class EmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;
    }

    /// <summary>
    /// An age rating such as "FSK 12" to the image "ic_age_12.png"; null when it holds no number.
    /// </summary>
    public class AgeRatingToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var age = new string((value?.ToString() ?? string.Empty).Where(char.IsDigit).ToArray());
            return age.Length == 0 ? null : ImageSource.FromFile($"ic_age_{age}.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
