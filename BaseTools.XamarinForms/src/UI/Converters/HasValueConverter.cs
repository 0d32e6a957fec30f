/*
 * Turns any bound value into one of two configurable results by asking whether it holds something.
 * Convert classifies the value through HasValue, may flip the verdict, then returns TrueValue or
 * FalseValue. ConvertBack throws, so the converter only works one way.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Converters
{
    /// <summary>
    /// TrueValue when the bound value has a value (not null, a non-empty string or collection,
    /// true, a non-zero number), else FalseValue; ConverterParameter "invert" swaps the two.
    /// </summary>
    public class HasValueConverter : IValueConverter
    {
        public object TrueValue { get; set; } = true;

        public object FalseValue { get; set; } = false;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var hasValue = HasValue(value);
            // Only the word invert in any letter case flips the result; a null or non-string
            // parameter, or any other text, leaves it as is.
            if (string.Equals(parameter as string, "invert", StringComparison.OrdinalIgnoreCase))
            {
                hasValue = !hasValue;
            }

            return hasValue ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static bool HasValue(object value)
        {
            switch (value)
            {
                case null:
                    return false;
                // This case must come before the IEnumerable case, since a string is also a
                // sequence; "" counts as empty, while " " has a value.
                case string text:
                    return text.Length > 0;
                case bool flag:
                    return flag;
                // Collections answer from Count without being enumerated; this case must come
                // before IEnumerable, which every ICollection also implements.
                case ICollection collection:
                    return collection.Count > 0;
                case IEnumerable sequence:
                    // Other sequences are started only far enough to see whether a first element
                    // exists.
                    return sequence.GetEnumerator().MoveNext();
                // Bool was matched above, so this reaches other primitives and decimal: 0, 0.0 and
                // 0m are empty, while 3 or -0.5 have a value.
                case IConvertible number when value.GetType().IsPrimitive || value is decimal:
                    return number.ToDouble(CultureInfo.InvariantCulture) != 0;
                // Anything else counts as having a value, including an enum, since it is not
                // primitive.
                default:
                    return true;
            }
        }
    }
}
