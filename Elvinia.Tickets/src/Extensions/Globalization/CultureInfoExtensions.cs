using System.Globalization;

namespace Elvinia.Tickets.Extensions.Globalization
{
	public static class CultureInfoExtensions
	{
		/// <summary>
		/// The language's own name for itself, e.g. "shqip" or "Deutsch".
		/// </summary>
		public static string GetNativeLanguageName(this CultureInfo culture, bool capitalize)
		{
			var name = culture.IsNeutralCulture || culture.Parent == CultureInfo.InvariantCulture
				? culture.NativeName
				: culture.Parent.NativeName;
			if (capitalize && name.Length > 0)
				name = char.ToUpper(name[0], culture) + name.Substring(1);
			return name;
		}

		/// <summary>
		/// Takes a copy of the other culture's date and time formats.
		/// </summary>
		public static void CopyDateTimeFormatFrom(this CultureInfo culture, CultureInfo source)
		{
			culture.DateTimeFormat = (DateTimeFormatInfo)source.DateTimeFormat.Clone();
		}
	}
}
