using System;
using System.Globalization;
using Elvinia.Tickets.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Extensions.Xaml
{
	/// <summary>
	/// The app's string for ResourceKey from StringResources (the key itself when the resources
	/// lack it), in upper case when IsUppercase is set.
	/// </summary>
	[ContentProperty(nameof(ResourceKey))]
	public class StringResourceExtension : IMarkupExtension
	{
		public string ResourceKey { get; set; }

		public bool IsUppercase { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			if (ResourceKey == null)
			{
				return null;
			}

			var text = StringResources.ResourceManager.GetString(ResourceKey, StringResources.Culture) ?? ResourceKey;
			return IsUppercase ? text.ToUpper(StringResources.Culture ?? CultureInfo.CurrentUICulture) : text;
		}
	}
}
