/*
 * Describes a selectable app language built from a CultureInfo, with its native name and the
 * two-letter codes it matches. Equality and hashing use only Name.
 */
using System.Collections.Generic;
using System.Globalization;
using Elvinia.Tickets.Extensions.Globalization;

namespace Elvinia.Tickets.Models
{
	public class Language
	{
		private readonly List<string> _languageCodes;

		public Language(CultureInfo cultureInfo, bool isFallback = false, List<string> alternativeLanguageCodes = null)
		{
			CultureInfo = cultureInfo;
			Name = CultureInfo.GetNativeLanguageName(true);
			TwoLetterISOLanguageName = CultureInfo.TwoLetterISOLanguageName;
			IsFallback = isFallback;
			// A list passed in is used as is, and the culture's own code is appended to it, so the
			// caller's list is changed.
			_languageCodes = alternativeLanguageCodes ?? new List<string>();
			_languageCodes.Add(CultureInfo.TwoLetterISOLanguageName);
		}

		public string Name { get; }
		public CultureInfo CultureInfo { get; }
		public string TwoLetterISOLanguageName { get; }
		public bool IsFallback { get; }
		public bool IsDefault { get; set; }

		public bool ContainsLanguageCode(string languageCode)
		{
			return _languageCodes.Contains(languageCode);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (obj is Language compareObj)
				return Name == compareObj.Name;
			return false;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return (17 * 23) + Name.GetHashCode();
			}
		}
	}
}
