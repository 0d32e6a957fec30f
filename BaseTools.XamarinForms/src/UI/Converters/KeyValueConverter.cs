using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Converters
{
    /// <summary>
    /// One entry of a KeyValueConverter: Key maps to Value; the IsDefault entry answers when no
    /// key matches.
    /// </summary>
    public class ConverterMapping
    {
        public object Key { get; set; }

        public object Value { get; set; }

        public bool IsDefault { get; set; }
    }

    /// <summary>
    /// Gives the Value of the mapping whose Key equals the bound value (or its text, ignoring
    /// case), else the Value of the default mapping, else null.
    /// </summary>
    [ContentProperty(nameof(Mappings))]
    public class KeyValueConverter : IValueConverter
    {
        public IList<ConverterMapping> Mappings { get; } = new List<ConverterMapping>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mapping = Mappings.FirstOrDefault(m => IsMatch(m.Key, value)) ?? Mappings.FirstOrDefault(m => m.IsDefault);
            return mapping?.Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static bool IsMatch(object key, object value)
        {
            if (key == null || value == null)
            {
                return key == value;
            }

            return Equals(key, value) || string.Equals(key.ToString(), value.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
