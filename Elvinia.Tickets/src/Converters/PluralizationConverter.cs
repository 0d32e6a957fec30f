using System;
using System.Globalization;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using Xamarin.Forms;

namespace Elvinia.Tickets.Converters
{
    /// <summary>
    /// A count as the singular or plural text (SingularForm and PluralForm are StringResources
    /// keys), chosen and formatted by Pluralizator, in upper case when IsUppercase is set.
    /// </summary>
    public class PluralizationConverter : IValueConverter
    {
        public string SingularForm { get; set; }

        public string PluralForm { get; set; }

        public bool IsUppercase { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var pluralizator = new Pluralizator(GetString(SingularForm), GetString(PluralForm));
            var text = pluralizator.CreateStringFromValue(System.Convert.ToDouble(value ?? 0, CultureInfo.InvariantCulture));
            return IsUppercase ? text.ToUpper(CultureInfo.CurrentUICulture) : text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static string GetString(string key)
        {
            return key == null ? string.Empty : StringResources.ResourceManager.GetString(key, StringResources.Culture) ?? key;
        }
    }
}
