/*
 * Chooses the app's language and applies it process-wide. On construction it sets the currency
 * format from the target culture's resources, then detects and applies a default language.
 * Applying a language updates the API's Accept-Language value, flags that language as default,
 * stores its culture name in settings and sets the default thread cultures. With a single entry in
 * AvailableLanguages, selection is disabled and detection returns that entry.
 */
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Extensions;
using Elvinia.Tickets.Extensions.Globalization;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elvinia.Tickets.Data.SharedPreferences;
using FreshMvvm;
using Xamarin.Forms;
using ViewModelBase = Elvinia.Tickets.ViewModels.Common.ViewModelBase;

namespace Elvinia.Tickets.Services
{
    public class LocalizationService : ILocalizationService
    {
        private const string CurrencySymbolStringName = "CurrencySymbol";

        private readonly IElviniaApiService _apiService;

        /// <summary>
        /// Passes isTarget true so the target culture does not copy date formats from
        /// TargetCulture, which is still null while this initializer runs.
        /// </summary>
        private static readonly CultureInfo TargetCulture = GetCultureInfo("sq-AL", true);

        public LocalizationService(IElviniaApiService apiService)
        {
            _apiService = apiService;
            // Field initializers, AvailableLanguages included, run before this body, so the
            // detection below already sees the language list.
            SetCurrencyFormat();
            SetDefaultLanguage();
        }

        public List<Language> AvailableLanguages { get; } = new List<Language>
        {
            new Language(TargetCulture, false),
        };

        private Language _currentLanguage;

        public Language CurrentLanguage
        {
            get => _currentLanguage;
            // Assigning a language immediately reapplies all culture side effects through
            // SetCurrentLanguage.
            set
            {
                _currentLanguage = value;
                SetCurrentLanguage(_currentLanguage);
            }
        }
        
        public bool CanSelectLanguage => AvailableLanguages.Count > 1;
        /// <summary>
        /// Hook for platform subclasses; this base version ignores the fallback argument and
        /// returns the target culture.
        /// </summary>
        protected virtual CultureInfo GetPlatformCulture(string fallbackLanguage)
        {
            return TargetCulture;
        }

        private void SetCurrentLanguage(Language language)
        {
            _currentLanguage = language;
            _apiService.AcceptLanguage = language.TwoLetterISOLanguageName;
            // Clearing every flag first keeps exactly one list entry marked default, provided the
            // chosen language is in the list.
            AvailableLanguages.ForEach(it => it.IsDefault = false);
            _currentLanguage.IsDefault = true;
            
            Settings.SelectedCultureName = language.CultureInfo.Name;
            CultureInfo.DefaultThreadCurrentUICulture = language.CultureInfo;
            CultureInfo.DefaultThreadCurrentCulture = language.CultureInfo;
            // The global progress dialog title is refreshed from resources each time a language is
            // applied.
            Acr.UserDialogs.ProgressDialogConfig.DefaultTitle = StringResources.Common_PleaseWait;
        }

        private void SetDefaultLanguage()
        {
            SetCurrentLanguage(DetectDefaultLanguage());
        }

        private Language DetectDefaultLanguage()
        {
            // Preference order: saved culture name, then the platform culture's two-letter code,
            // then the fallback entry, then the first entry; with one language only the last step
            // runs.
            if (AvailableLanguages.Count > 1)
            {
                Language language;
                var cultureName = Settings.SelectedCultureName;
                if (!string.IsNullOrEmpty(cultureName))
                {
                    language = AvailableLanguages.FirstOrDefault(it => it.CultureInfo.Name == cultureName);
                    if (language != null)
                        return language;
                }

                var currentLanguageCode = GetPlatformCulture(TargetCulture.TwoLetterISOLanguageName)?.TwoLetterISOLanguageName;
                language = AvailableLanguages.FirstOrDefault(it => it.ContainsLanguageCode(currentLanguageCode));
                if (language != null)
                    return language;

                language = AvailableLanguages.FirstOrDefault(it => it.IsFallback);
                if (language != null)
                    return language;
            }
            
            return AvailableLanguages.First();
        }

        private async void SetCurrencyFormat()
        {
            // The symbol is looked up in the target culture's resources, whatever language is
            // selected.
            var currencyString = StringResources.ResourceManager.GetString(CurrencySymbolStringName, TargetCulture);
            CurrencyFormatter.Instance.SetCurrencyFormat("{1:###,##0.00} {0}", currencyString);
        }

        private static CultureInfo GetCultureInfo(string cultureName, bool isTarget = false)
        {
            var cultureInfo = new CultureInfo(cultureName);
            if (!isTarget)
                cultureInfo.CopyDateTimeFormatFrom(TargetCulture);
            return cultureInfo;
        }
    }
}
