using System;
using System.Globalization;

namespace Elvinia.Tickets.Helpers
{
	/// <summary>
	/// Formats a count with the singular format for one and the plural format otherwise.
	/// </summary>
	public class Pluralizator
	{
		private readonly string _singularFormat;
		private readonly string _pluralFormat;

		public Pluralizator(string singularFormat, string pluralFormat)
		{
			_singularFormat = singularFormat;
			_pluralFormat = pluralFormat;
		}

		public string CreateStringFromValue(int value, CultureInfo culture = null)
		{
			return CreateStringFromValue((double)value, culture);
		}

		public string CreateStringFromValue(double value, CultureInfo culture = null)
		{
			var format = Math.Abs(value) == 1 ? _singularFormat : _pluralFormat;
			return string.Format(culture ?? CultureInfo.CurrentUICulture, format, value);
		}
	}
}
