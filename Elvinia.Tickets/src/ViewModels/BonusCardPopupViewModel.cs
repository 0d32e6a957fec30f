/*
 * Fills a popup's bindable card type, grouped card number and holder name from the account
 * service's cached user, and offers a command that pops the top popup with animation. Loading
 * starts in the constructor without being awaited, so the properties begin empty and raise change
 * notifications once the user arrives. A null user or a failed fetch leaves them empty.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BaseTools.Core.Common;
using BaseTools.Core.DI;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels
{
    public class BonusCardPopupViewModel : ObservableObject
    {
        private readonly IAccountService _accountService;
        private Data.Models.BonusCardType _cardType;
        private string _cardNumber;
        private string _userName;

        public BonusCardPopupViewModel()
        {
            // Resolved through the service locator because the parameterless constructor receives
            // no dependencies; it must be set before Init runs.
            _accountService = ServiceFactory.Instance.Resolve<IAccountService>();
            CloseCommand = new ActionCommand(Close);
            Init();
        }

        public ActionCommand CloseCommand { get; protected set; }

        public Data.Models.BonusCardType CardType
        {
            get => _cardType;
            set
            {
                if (SetProperty(ref _cardType, value))
                {
                    // IsFamilyFilmClubCard is computed from CardType, so its change is raised here
                    // for bindings to refresh.
                    OnPropertyChanged(nameof(IsFamilyFilmClubCard));
                }
            }
        }

        public bool IsFamilyFilmClubCard => CardType == Data.Models.BonusCardType.FamilyFilmClubCard;

        public string CardNumber
        {
            get => _cardNumber;
            set
            {
                if (SetProperty(ref _cardNumber, value))
                {
                    OnPropertyChanged(nameof(CardNumberFormatted));
                }
            }
        }

        public string CardNumberFormatted
        {
            get
            {
                if (!string.IsNullOrEmpty(CardNumber))
                {
                    // Inserts a space after every complete group of four characters: "1234567890"
                    // becomes "1234 5678 90", and "12345678" becomes "1234 5678 " with a trailing
                    // space.
                    return Regex.Replace(CardNumber, ".{4}", "$0 ");
                }

                return null;
            }
        }

        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        private async void Init()
        {
            try
            {
                var user = await _accountService.GetUser(Data.Services.CacheFetchingMode.Cache);

                if (user == null)
                {
                    return;
                }

                CardType = user.BonusCardType;
                CardNumber = user.BonusCardNumber;
                UserName = user.FullName;
            }
            catch (Exception)
            {
                // When the user cannot be fetched the popup keeps its empty defaults.
            }
        }

        private async Task Close()
        {
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
