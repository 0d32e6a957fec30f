/*
 * Runs the first, mandatory sign-up page: first and last name, email, password with repeat, and at
 * least one favourite cinema. Field setters recompute error texts and raise change notifications
 * for the validity properties. Most errors stay hidden until NextCommand sets IsAlreadyValidated,
 * which then checks every field at once. CreateAccountNextStep checks the form, asks the account
 * service whether the email is free, writes the fields into User and pushes the optional-details
 * page. Chosen cinemas come back from the chooser page through ReverseInit, and an AppleAccount
 * passed to Init prefills the name and email fields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels.Login
{
    public class CreateAccountMandatoryViewModel : ViewModelBase
    {
        protected readonly IAccountService AccountService;
        private readonly ISnackbarService SnackbarService;

        private string _firstName;
        private string _lastName;
        private string _email;
        private string _password;
        private string _repeatPassword;
        /// <summary>
        /// Becomes true on the first Next press and is never reset here; before that, ValidateEmail
        /// and ValidatePassword do nothing, and the name and cinema checks pass.
        /// </summary>
        private bool _isAlreadyValidated;
        /// <summary>
        /// Holds the server's answer; cleared whenever Email changes, so an old answer never blocks
        /// a new address.
        /// </summary>
        private bool _isEmailOccupied;
        private string _emailError;
        private string _passwordError;
        private string _repeatPasswordError;
        /// <summary>
        /// Set after pushing the next page, so the next OnNavigatedToView refills the fields from
        /// User once.
        /// </summary>
        private bool _changesAreSavedToUserObject;
        /// <summary>
        /// Starts as an empty list, so the chooser command and the Select in CreateAccountNextStep
        /// work before any choice is made.
        /// </summary>
        private List<FavoriteCinema> _favoriteCinemaItems = new List<FavoriteCinema>();

        protected User User { get; set; }
        
        public string FirstName
        {
            get => _firstName;
            set
            {
                if (SetProperty(ref _firstName, value))
                {
                    OnPropertyChanged(nameof(IsFirstNameValid));
                    OnPropertyChanged(nameof(IsFormValid));
                }
            }
        }

        public string LastName
        {
            get => _lastName;
            set
            {
                if (SetProperty(ref _lastName, value))
                {
                    OnPropertyChanged(nameof(IsLastNameValid));
                    OnPropertyChanged(nameof(IsFormValid));
                }
            }
        }

        public string Email
        {
            get => _email;
            set
            {
                if (SetProperty(ref _email, value))
                {
                    ValidateEmail();
                    OnPropertyChanged(nameof(IsEmailValid));
                    OnPropertyChanged(nameof(IsFormValid));
                    // When this changes from true to false, its setter runs ValidateEmail again,
                    // which drops the occupied message.
                    IsEmailOccupied = false;
                }
            }
        }

        public List<FavoriteCinema> FavoriteCinemaItems
        {
            get => _favoriteCinemaItems;

            set
            {
                if (SetProperty(ref _favoriteCinemaItems, value))
                {
                    OnPropertyChanged(nameof(FavoriteCinemas));
                    OnPropertyChanged(nameof(IsFavoriteCinemasValid));
                    OnPropertyChanged(nameof(IsFormValid));
                }
            }
        }

        /// <summary>
        /// Joins the selected cinema names with ToCommaString; a null list gives null.
        /// </summary>
        public string FavoriteCinemas => FavoriteCinemaItems?.Select(i => i.Name).ToCommaString();

        public string Password
        {
            get => _password;
            set
            {
                if (SetProperty(ref _password, value))
                {
                    ValidatePassword();
                    // The repeat field is re-checked too, so a mismatch appears or clears when
                    // either password field is edited.
                    ValidateReenteredPassword();
                    OnPropertyChanged(nameof(IsFormValid));
                }
            }
        }

        public string RepeatPassword
        {
            get => _repeatPassword;
            set
            {
                if (SetProperty(ref _repeatPassword, value))
                {
                    ValidateReenteredPassword();
                    OnPropertyChanged(nameof(IsFormValid));
                }
            }
        }

        public bool IsAlreadyValidated
        {
            get => _isAlreadyValidated;
            set
            {
                if (SetProperty(ref _isAlreadyValidated, value))
                {
                    // Turning validation on fills every error text and notifies every validity
                    // property, so all errors show at once.
                    ValidateEmail();
                    ValidatePassword();
                    ValidateReenteredPassword();
                    OnPropertyChanged(nameof(IsFirstNameValid));
                    OnPropertyChanged(nameof(IsLastNameValid));
                    OnPropertyChanged(nameof(IsEmailValid));
                    OnPropertyChanged(nameof(IsFavoriteCinemasValid));
                    OnPropertyChanged(nameof(IsFormValid));
                }
            }
        }
        
        public bool IsEmailOccupied
        {
            get => _isEmailOccupied;
            set
            {
                if (SetProperty(ref _isEmailOccupied, value))
                {
                    ValidateEmail();
                }
            }
        }

        public string EmailError
        {
            get => _emailError;
            set => SetProperty(ref _emailError, value);
        }

        public string PasswordError
        {
            get => _passwordError;
            set => SetProperty(ref _passwordError, value);
        }

        public string RepeatPasswordError
        {
            get => _repeatPasswordError;
            set => SetProperty(ref _repeatPasswordError, value);
        }

        private void ValidateEmail()
        {
            if (!IsAlreadyValidated)
                return;

            // Checks run in order: empty, format, occupied. Only the first failing message is
            // shown; an empty email shows just the empty message.
            if (string.IsNullOrEmpty(Email))
            {
                EmailError = StringResources.CreateAccount_EmailIsEmpty;
            }
            else if (!ValidationHelper.IsEmailValid(Email))
            {
                EmailError = StringResources.CreateAccount_EmailInvalid;
            }
            else if (IsEmailOccupied)
            {
                EmailError = StringResources.CreateAccount_EmailOccupied;
            }
            else
            {
                EmailError = null;
            }
        }

        private void ValidatePassword()
        {
            if (!IsAlreadyValidated)
                return;

            // Checks run in order: empty, length, then the remaining rules. Only the first failure
            // is shown.
            if (string.IsNullOrEmpty(Password))
            {
                PasswordError = StringResources.CreateAccount_PasswordIsEmpty;
            }
            else if (!ValidationHelper.IsPasswordLengthValid(Password))
            {
                PasswordError = StringResources.CreateAccount_PasswordLengthInvalid;
            }
            else if (!ValidationHelper.IsValidPassword(Password))
            {
                PasswordError = StringResources.CreateAccount_PasswordInvalid;
            }
            else
            {
                PasswordError = null;
            }
        }

        private void ValidateReenteredPassword()
        {
            var isEmpty = string.IsNullOrEmpty(RepeatPassword);

            // A mismatch is reported even before validation starts, but an empty repeat only
            // counts after it. For example, "abc1" against "abc" errors at once, while an empty
            // repeat before Next shows nothing.
            if (!isEmpty && !IsRepeatPasswordValid)
            {
                RepeatPasswordError = StringResources.CreateAccount_RepeatPasswordInvalid;
            }
            else if (IsAlreadyValidated && isEmpty)
            {
                RepeatPasswordError = StringResources.CreateAccount_RepeatPasswordIsEmpty;
            }
            else
            {
                RepeatPasswordError = null;
            }
        }

        public bool IsFirstNameValid => !IsAlreadyValidated || !string.IsNullOrEmpty(FirstName);

        public bool IsLastNameValid => !IsAlreadyValidated || !string.IsNullOrEmpty(LastName);

        /// <summary>
        /// Unlike the name and cinema checks, email and password validity ignore
        /// IsAlreadyValidated, so IsFormValid stays false until they pass, even before Next.
        /// </summary>
        public bool IsEmailValid => !string.IsNullOrEmpty(Email) && ValidationHelper.IsEmailValid(Email);

        /// <summary>
        /// With a null list, Count gives null and the comparison is false.
        /// </summary>
        public bool IsFavoriteCinemasValid => !IsAlreadyValidated || FavoriteCinemaItems?.Count > 0;

        public bool IsPasswordValid =>
            !string.IsNullOrEmpty(Password) && ValidationHelper.IsPasswordLengthValid(Password) &&
            ValidationHelper.IsValidPassword(Password);

        /// <summary>
        /// Null and empty are treated alike, so two empty fields match; an empty password is
        /// rejected by IsPasswordValid instead.
        /// </summary>
        public bool IsRepeatPasswordValid => (Password ?? string.Empty) == (RepeatPassword ?? string.Empty);

        public bool IsFormValid =>
            IsFirstNameValid && IsLastNameValid && IsEmailValid && IsFavoriteCinemasValid && IsPasswordValid &&
            IsRepeatPasswordValid;

        public ICommand FavoriteCinemasCommand { get; set; }

        public ICommand SelectLocalityCommand { get; set; }

        public ICommand SelectCityCommand { get; set; }

        public ActionCommand NextCommand { get; }

        public CreateAccountMandatoryViewModel(IAccountService accountService, ISnackbarService snackbarService)
        {
            AccountService = accountService;
            SnackbarService = snackbarService;
            User = new User();

            // Sends the ids of the current favourites to the chooser, whose result returns through
            // ReverseInit.
            FavoriteCinemasCommand = new ActionCommand(() => CoreMethods.PushPageModel<FavoriteCinemasViewModel>(
                new FavoriteCinemaChooserParameters()
                {
                    SelectedIds = FavoriteCinemaItems.Where(f => f.IsFavorite).Select(f => f.Id).ToList(),
                    IsLoggedInMode = false,
                }));

            SelectLocalityCommand = new ActionCommand(() => CoreMethods.PushPageModel<LocalitySelectionViewModel>(true));

            // Disabled while busy; UpdateBusyState raises the change so the button follows IsBusy.
            NextCommand = new ActionCommand(CreateAccountNextStep, () => !IsBusy);
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // Other initData is ignored, and the empty User from the constructor stays in place.
            if (initData is AppleAccount account)
            {
                User = new User()
                {
                    FirstName = account.FirstName,
                    LastName = account.LastName,
                    Email = account.Email,
                    IsConnectedToApple = true,
                    AppleUserId = account.UserId,
                };

                // The setters run the field checks, but errors stay hidden because
                // IsAlreadyValidated is still false.
                FillViewModelProperties();
            }
         }

        protected override void OnNavigatedToView()
        {
            base.OnNavigatedToView();
            // A one-shot refill: the flag is cleared first, so later appearances keep what the
            // user typed.
            if (_changesAreSavedToUserObject)
            {
                _changesAreSavedToUserObject = false;
                FillViewModelProperties();
            }
        }

        private void FillViewModelProperties()
        {
            FirstName = User.FirstName;
            LastName = User.LastName;
            Email = User.Email;
        }

        protected override void UpdateBusyState(bool isBusy)
        {
            base.UpdateBusyState(isBusy);
            NextCommand.NotifyCanExecuteChanged();
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
            // Only a List<FavoriteCinema> replaces the selection; other returned data is ignored.
            if (returnedData is List<FavoriteCinema> favoriteCinemas)
                FavoriteCinemaItems = favoriteCinemas;
        }

        private async Task CreateAccountNextStep()
        {
            if (IsBusy)
                return;

            // Shows all errors before the form check; only the first press changes the value and
            // triggers the full validation.
            IsAlreadyValidated = true;

            if (!IsFormValid)
                return;

            // False means the server check failed and an alert was shown; true only means the
            // check ran.
            if (!await CheckIfEmailOccupied())
                return;

            // For an occupied address, the IsEmailOccupied setter has already shown the message,
            // so the method just stops.
            if (IsEmailOccupied)
                return;

            User.FirstName = FirstName;
            User.LastName = LastName;
            User.Email = Email;
            User.Password = Password;
            // Only the cinema ids are stored on User.
            User.PreferredComplexList = FavoriteCinemaItems.Select(i => i.Id).ToList();
            _changesAreSavedToUserObject = true;

            await CoreMethods.PushPageModel<CreateAccountOptionalViewModel>(User);
        }

        private async Task<bool> CheckIfEmailOccupied()
        {
            // Stays false when the API call throws, so the caller stops.
            var result = false;

            UpdateBusyState(true);
            DialogsService.ShowLoading();

            try
            {
                var isValid = await AccountService.ValidateEmail(Email);
                // The service answers true for a free address, so the inverse is stored; the
                // setter then shows or clears the occupied message.
                IsEmailOccupied = !isValid;
                result = true;
            }
            catch (ApiException e)
            {
                // Only ApiException is caught; it is shown as an alert and the result stays false.
                HandleApiException(e, ErrorViewType.Alert);
            }

            // Loading and busy state are released after both success and a caught ApiException.
            UserDialogs.Instance.HideLoading();
            UpdateBusyState(false);

            return result;
        }
    }
}
