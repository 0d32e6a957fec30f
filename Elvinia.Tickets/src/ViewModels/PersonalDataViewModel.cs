/*
 * Shows a user's personal data read-only and opens the edit, change password and delete account
 * pages. Every displayed property reads straight from the held User, so refreshing the view only
 * means raising their change notifications. EditCommand passes the User to the edit page. When
 * that page returns a UserPersonalInfo, the User is reloaded from the account service's cache and
 * the notifications are raised again.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels
{
    public class PersonalDataViewModel : ViewModelBase
    {
        #region Fields

        protected readonly IAccountService AccountService;
        protected readonly ISnackbarService SnackbarService;

        private User _user;

        #endregion

        #region Properties

        /// <summary>
        /// A null value is ignored and the previous user is kept. This matters because every
        /// display property dereferences User.
        /// </summary>
        protected User User
        {
            get => _user;
            set
            {
                if (value == null) return;

                if (SetProperty(ref _user, value))
                {
                    InitUser();
                }
            }
        }

        public string FirstName => User.FirstName;

        public string LastName => User.LastName;

        public string Email => User.Email;

        public System.DateTime? DateOfBirth => User.DateOfBirth;

        public Gender Gender => User.Gender;

        public string MobileNumber => User.MobilePhone;
        /// <summary>
        /// Maps the three-letter code in WorkZipCode to a localized country name. An unknown code,
        /// or null, is returned as it is; for example "ROU" gives the Romania text and "XYZ" stays
        /// "XYZ".
        /// </summary>
        public string Country
        {
            get
            {
                var country = User.WorkZipCode;
                switch (country)
                {
                    case "AUT":
                        return StringResources.Austria;
                    case "ROU":
                        return StringResources.Romania;
                    case "HRV":
                        return StringResources.Croatia;
                    case "SVN":
                        return StringResources.Slovenia;
                    case "SRB":
                        return StringResources.Serbia;
                    case "MNE":
                        return StringResources.Montenegro;
                    case "RKS":
                        return StringResources.Kosovo;
                    case "BIH":
                        return StringResources.Bosnia;
                    case "ALB":
                        return StringResources.Albania;
                    case "GRE":
                        return StringResources.Greece;
                    case "MKD":
                        return StringResources.Macedonia;
                    case "ITA":
                        return StringResources.Italy;
                    default:
                        return country;
                }
            }
        }
        public string ZipCode => User.ZipCode;
        public string City => User.City;
        public string LocalityName => User.LocalityName;
        public string Address => User.Address1;

        public ICommand ChangePasswordCommand { get; }
        public ICommand EditCommand { get; }

        public ICommand DeleteAccountCommand { get; }
        #endregion


        #region Constructor

        public PersonalDataViewModel(IAccountService accountService, ISnackbarService snackbarService)
        {
            AccountService = accountService;
            SnackbarService = snackbarService;

            ChangePasswordCommand = new ActionCommand(() => CoreMethods.PushPageModel<ChangePasswordViewModel>());
            // The current User becomes the edit page's Init data, and it is then its baseline for
            // comparisons.
            EditCommand = new ActionCommand(() => CoreMethods.PushPageModel<PersonalDataEditViewModel>(User));

            DeleteAccountCommand = new ActionCommand(DeleteAccount);
        }

        #endregion

        #region Methods

        #region Nav

        public override void Init(object initData)
        {
            base.Init(initData);

            User = (User)initData;
        }

        /// <summary>
        /// The returned object is only a signal; the fresh data comes from the cache. InitUser is
        /// called explicitly because the setter does not run it when the cached instance is the
        /// same one or null.
        /// </summary>
        public override async void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            if (returnedData is UserPersonalInfo)
            {
                User = await AccountService.GetUser(CacheFetchingMode.Cache);
                InitUser();
            }
        }

        /// <summary>
        /// Ignores isModal and always passes the current User back to the calling page.
        /// </summary>
        public override void GoBack(bool isModal)
        {
            CoreMethods.PopPageModel(User);
        }

        #endregion

        /// <summary>
        /// The properties hold no state of their own, so raising their names is enough to refresh
        /// the whole view.
        /// </summary>
        private void InitUser()
        {
            OnPropertyChanged(nameof(FirstName));
            OnPropertyChanged(nameof(LastName));
            OnPropertyChanged(nameof(Email));
            OnPropertyChanged(nameof(DateOfBirth));
            OnPropertyChanged(nameof(Gender));
            OnPropertyChanged(nameof(MobileNumber));
            OnPropertyChanged(nameof(Country));
            OnPropertyChanged(nameof(ZipCode));
            OnPropertyChanged(nameof(City));
            OnPropertyChanged(nameof(LocalityName));
            OnPropertyChanged(nameof(Address));
        }

        /// <summary>
        /// Opens the delete account page with no init data.
        /// </summary>
        private async Task DeleteAccount()
        {
            await CoreMethods.PushPageModel<DeleteAccountViewModel>(null, true);
        }
        #endregion
    }
}
