/*
 * The current language, which can be set, the available languages, and whether a language can be
 * selected.
 */
using Elvinia.Tickets.Models;
using System.Collections.Generic;

namespace Elvinia.Tickets.Services
{
	public interface ILocalizationService
	{
		Language CurrentLanguage { get; set; }

		bool CanSelectLanguage { get; }

		List<Language> AvailableLanguages { get; }
	}
}
