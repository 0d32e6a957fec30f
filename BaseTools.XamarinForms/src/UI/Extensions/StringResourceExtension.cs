using System;
using System.Globalization;
using BaseTools.Core.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BaseTools.XamarinForms.UI.Extensions
{
    /// <summary>
    /// The localized string for ResourceKey from GlobalResourceManager (the key itself when no
    /// string is found), passed through Converter when one is set.
    /// </summary>
    [ContentProperty(nameof(ResourceKey))]
    public class StringResourceExtension : IMarkupExtension
    {
        public string ResourceKey { get; set; }

        public IValueConverter Converter { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var text = GlobalResourceManager.Instance?.GetString(ResourceKey) ?? ResourceKey;
            return Converter == null ? text : Converter.Convert(text, typeof(string), null, CultureInfo.CurrentUICulture);
        }
    }
}
