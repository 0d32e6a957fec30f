using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels
{
    /// <summary>
    /// Language choice, shown as the first screen on the first run (init data true) or modally
    /// from the settings. A new language rebuilds the main page so every text is reloaded.
    /// </summary>
    public class LanguageSelectorViewModel : ViewModelBase
    {
        private readonly ILocalizationService LocalizationService;

        private bool _isFirstRun;

        public LanguageSelectorViewModel(ILocalizationService localizationService)
        {
            LocalizationService = localizationService;

            LanguageItemsCollection = LocalizationService.AvailableLanguages
                .Select(language => new PickerItemViewModel(language.Name, language)
                {
                    IsSelected = language.Equals(LocalizationService.CurrentLanguage)
                })
                .ToList();

            LanguageSelectedCommand = new ActionCommand<PickerItemViewModel>(SelectLanguage);
        }

        public List<PickerItemViewModel> LanguageItemsCollection { get; }

        public ICommand LanguageSelectedCommand { get; }

        public override void Init(object initData)
        {
            base.Init(initData);

            _isFirstRun = initData is bool isFirstRun && isFirstRun;
        }

        /// <summary>
        /// On the first run there is no page to go back to, so closing keeps the current language
        /// and opens the main page.
        /// </summary>
        public override void GoBack(bool isModal = false)
        {
            if (_isFirstRun)
            {
                ((App)Application.Current).ReloadMainTabbedPage();
            }
            else
            {
                base.GoBack(true);
            }
        }

        private void SelectLanguage(PickerItemViewModel item)
        {
            foreach (var languageItem in LanguageItemsCollection)
            {
                languageItem.IsSelected = languageItem == item;
            }

            var language = (Language)item.AssociatedData;
            if (!_isFirstRun && language.Equals(LocalizationService.CurrentLanguage))
            {
                base.GoBack(true);
                return;
            }

            LocalizationService.CurrentLanguage = language;
            ((App)Application.Current).ReloadMainTabbedPage();
        }
    }
}
