/*
 * Backs the form for editing a user's personal data. Init receives a User, whose values are copied
 * into separate bindable properties, so the User itself stays as the unedited baseline. Each
 * setter raises the validity properties it affects, and IsAlreadyValidated holds back
 * required-field errors until the first save attempt. SaveUser first asks the server whether a
 * changed email is free. Only then does it open validation, send the update, sign out if the email
 * changed, log an analytics event when a compared field differs and pop the page with the server's
 * result. A city picked on the locality selection page comes back through ReverseInit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Requests;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels
{
    public class PersonalDataEditViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Used by SaveUser for the update, sign-out and email availability calls.
        /// </summary>
        protected readonly IAccountService AccountService;
        private readonly ISnackbarService SnackbarService;

        /// <summary>
        /// The User passed to Init. Edits never write back into it, so CheckIfEmailOccupied,
        /// SaveUser and IsPersonalDataChanged can compare the form against the values it started
        /// with.
        /// </summary>
        private User _user;

        private string _firstName;
        private string _lastName;
        private string _email;
        private string _emailError;
        private bool _isEmailOccupied;
        private DateTime? _dateOfBirth;
        private string _dateOfBirthView;

        private PickerItemViewModel _selectedGender;

        private string _mobileNumber;

        private string _zipCode;
        private string _city;
        /// <summary>
        /// Has no bindable property. It is filled from the User or from the locality selection, and
        /// it is only read when the save request is built.
        /// </summary>
        private string _localityName;
        public bool _isCityVisible;

        private string _address;

        /// <summary>
        /// Nothing in this class sets it back to false, so after the first save attempt gets past
        /// the email check, errors update live as the user types.
        /// </summary>
        private bool _isAlreadyValidated;
        #endregion

        #region Properties

        public List<PickerItemViewModel> GenderItems { get; }

        /// <summary>
        /// Assigning a different instance reloads every form field through InitUser. Assigning the
        /// same instance changes nothing, because SetProperty reports no change.
        /// </summary>
        protected User User
        {
            get => _user;
            set
            {
                if (SetProperty(ref _user, value))
                {
                    InitUser();
                }
            }
        }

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
                    // ValidateEmail runs while the old occupied flag is still set. If the flag was
                    // true, the reset below changes it, and its setter runs ValidateEmail again
                    // with the flag cleared and raises IsEmailValid.
                    ValidateEmail();
                    OnPropertyChanged(nameof(IsFormValid));

                    // After property changed, is email occupied should be false because it's not validated.
                    // Is it is validated, it will be set later in CheckIfEmailOccupied method.
                    IsEmailOccupied = false;
                }
            }
        }

        public string EmailError
        {
            get => _emailError;
            set => SetProperty(ref _emailError, value);
        }

        // If email is occupied, revalidate email input.
        public bool IsEmailOccupied
        {
            get => _isEmailOccupied;
            set
            {
                if (SetProperty(ref _isEmailOccupied, value))
                {
                    ValidateEmail();
                    OnPropertyChanged(nameof(IsEmailValid));
                }
            }
        }

        public DateTime? DateOfBirth
        {
            get => _dateOfBirth;
            set
            {
                // The display string below is rebuilt on every assignment, even when SetProperty
                // reports no change. A null date is formatted through GetValueOrDefault.
                SetProperty(ref _dateOfBirth, value);
                
                DateOfBirthView = value.GetValueOrDefault().ToShortDateString();
            }
        }

        public string DateOfBirthView
        {
            get => _dateOfBirthView;
            set { SetProperty(ref _dateOfBirthView, value); }
        }

        /// <summary>
        /// Recomputed on each read as three years before today.
        /// </summary>
        public static DateTime MaxBirthDate => DateTime.Today.AddYears(-3);

        public PickerItemViewModel SelectedGender
        {
            get => _selectedGender;
            set => SetProperty(ref _selectedGender, value);
        }

        /// <summary>
        /// Casts the picker item's AssociatedData back to Gender. With nothing selected it falls
        /// back to the enum's default value.
        /// </summary>
        private Gender Gender => (Gender) (SelectedGender?.AssociatedData ?? default(Gender));

        public string MobileNumber
        {
            get => _mobileNumber;
            set
            {
                if (SetProperty(ref _mobileNumber, value))
                {
                    OnPropertyChanged(nameof(IsMobileNumberValid));
                    OnPropertyChanged(nameof(IsFormValid));
                }
            }
        }

        public string ZipCode
        {
            get => _zipCode;
            set
            {
                if (SetProperty(ref _zipCode, value))
                {
                    OnPropertyChanged(nameof(IsZipCodeValid));
                    OnPropertyChanged(nameof(IsFormValid));
                }
            }
        }

        public string City
        {
            get => _city;
            set
            {
                SetProperty(ref _city, value);
            }
        }
        public bool IsCityVisible
        {
            get => _isCityVisible;
            set 
            { 
                SetProperty(ref _isCityVisible, value);
            }
        }

        public string Address
        {
            get => _address;
            set { SetProperty(ref _address, value); }
        }

        /// <summary>
        /// The error texts are formatted with the same limits the validity checks use, 15 digits
        /// and 5 characters.
        /// </summary>
        public string MobileNumberError => string.Format(StringResources.PersonalData_MobileNumberInvalid, MaxMobileNumberDigitCount);
        public string ZipCodeError => string.Format(StringResources.PersonalData_ZipCodeInvalid, ZipCodeNumbersCount);

        // Is already validated is used for hiding the error message, that the field is required,
        // while the form hasn't been validated and the required field is empty.
        public bool IsAlreadyValidated
        {
            get => _isAlreadyValidated;
            set
            {
                if (SetProperty(ref _isAlreadyValidated, value))
                {
                    OnPropertyChanged(nameof(IsFirstNameValid));
                    OnPropertyChanged(nameof(IsEmailValid));
                    OnPropertyChanged(nameof(IsLastNameValid));
                    OnPropertyChanged(nameof(IsMobileNumberValid));
                    OnPropertyChanged(nameof(IsZipCodeValid));
                    OnPropertyChanged(nameof(IsFormValid));
                }
            }
        }

        public bool IsFirstNameValid => !IsAlreadyValidated || !string.IsNullOrEmpty(FirstName);
        public bool IsLastNameValid => !IsAlreadyValidated || !string.IsNullOrEmpty(LastName);

        /// <summary>
        /// An empty number passes. Once validated, a 16-character number fails, while exactly 15
        /// characters passes.
        /// </summary>
        public bool IsMobileNumberValid => !IsAlreadyValidated ||
                                           string.IsNullOrEmpty(MobileNumber) ||
                                           !(MobileNumber.Length > MaxMobileNumberDigitCount);

        /// <summary>
        /// Unlike the other checks, this one ignores IsAlreadyValidated, so an empty or malformed
        /// email keeps IsFormValid false from the start, and a taken one once the server has said so.
        /// </summary>
        public bool IsEmailValid => !string.IsNullOrEmpty(Email) && ValidationHelper.IsEmailValid(Email) && !IsEmailOccupied;

        /// <summary>
        /// An empty zip passes. Otherwise the length must be exactly 5, so "1234" or "123456" fails
        /// once validated.
        /// </summary>
        public bool IsZipCodeValid => !IsAlreadyValidated ||
                                      string.IsNullOrEmpty(ZipCode) ||
                                      ZipCode.Length == ZipCodeNumbersCount;

        public bool IsFormValid =>
            IsFirstNameValid &&
            IsLastNameValid &&
            IsMobileNumberValid &&
            IsZipCodeValid &&
            IsEmailValid;

        public ActionCommand SaveCommand { get; }
        public System.Windows.Input.ICommand SelectLocalityCommand { set; get; }

        #endregion

        #region Constructor

        public PersonalDataEditViewModel(IAccountService accountService, ISnackbarService snackbarService)
        {
            AccountService = accountService;
            SnackbarService = snackbarService;

            // Each item carries its Gender as AssociatedData, which the Gender property and
            // InitUser cast back.
            GenderItems = new List<PickerItemViewModel>
            {
                new PickerItemViewModel(StringResources.Gender_Male, Gender.Male),
                new PickerItemViewModel(StringResources.Gender_Female, Gender.Female)
            };

            // The city picked on that page returns through ReverseInit.
            SelectLocalityCommand = new ActionCommand(() => CoreMethods.PushPageModel<LocalitySelectionViewModel>());

            // The command is disabled while busy. UpdateBusyState raises NotifyCanExecuteChanged
            // so that a bound button re-checks this.
            SaveCommand = new ActionCommand(SaveUser, () => !IsBusy);

            // Nothing else in this class changes it.
            IsCityVisible = true;
        }

        #endregion

        #region Methods

        public static int ZipCodeNumbersCount => 5;
        public static int MaxMobileNumberDigitCount => 15;

        #region Nav

        /// <summary>
        /// initData must be a User, for example the one passed by PersonalDataViewModel's
        /// EditCommand, or the cast throws.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            User = (User)initData;
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
            // Only a CityItemViewModel result is handled. City goes through its property so the
            // view updates, while the locality name is stored silently for the request.
            if (returnedData is CityItemViewModel city)
            {
                City = city.Nume;
                _localityName = city.LocalityName;
            }
        }

        #endregion

        /// <summary>
        /// Setting Email here runs ValidateEmail, but it returns at once because IsAlreadyValidated
        /// is still false. If no picker item matches User.Gender, SelectedGender becomes null.
        /// </summary>
        private void InitUser()
        {
            FirstName = User.FirstName;
            LastName = User.LastName;
            Email = User.Email;
            DateOfBirth = User.DateOfBirth;
            DateOfBirthView = User.DateOfBirth.GetValueOrDefault().ToShortDateString();
            SelectedGender = GenderItems.FirstOrDefault(i => (Gender)i.AssociatedData == User.Gender);
            MobileNumber = User.MobilePhone;
            ZipCode = User.ZipCode;
            City = User.City;
            _localityName = User.LocalityName;
            Address = User.Address1;
        }

        /// <summary>
        /// Does nothing until the first save attempt. After that, the first failing check wins, in
        /// order empty, malformed, occupied, and a passing email clears the error.
        /// </summary>
        private void ValidateEmail()
        {
            if (!IsAlreadyValidated)
            {
                return;
            }

            if (string.IsNullOrEmpty(Email))
            {
                EmailError = StringResources.CreateAccount_EmailIsEmpty;
                return;
            }

            if (!ValidationHelper.IsEmailValid(Email))
            {
                EmailError = StringResources.CreateAccount_EmailInvalid;
                return;
            }

            if (IsEmailOccupied)
            {
                EmailError = StringResources.CreateAccount_EmailOccupied;
                return;
            }

            EmailError = null;
        }

        /// <summary>
        /// Keeps SaveCommand's enabled state in step with IsBusy.
        /// </summary>
        protected override void UpdateBusyState(bool isBusy)
        {
            base.UpdateBusyState(isBusy);

            SaveCommand.NotifyCanExecuteChanged();
        }

        private async Task SaveUser()
        {
            // Stops a second save from starting while a request or email check is running.
            if (IsBusy)
            {
                return;
            }

            // First check if email is occupied. That must be checked and notified to the user
            // before user sees all validation errors.
            var emailIsChecked = await CheckIfEmailOccupied();
            // A false result means the availability call failed, which HandleApiException has
            // already reported. The form is then left unvalidated.
            if (!emailIsChecked || IsEmailOccupied)
            {
                if (IsEmailOccupied)
                {
                    // Set directly because the IsEmailOccupied setter's ValidateEmail call returns
                    // early while IsAlreadyValidated is still false on a first attempt.
                    EmailError = StringResources.CreateAccount_EmailOccupied;
                }
                return;
            }

            // Opening validation raises every validity property at once, so all required-field
            // errors appear together. ValidateEmail then fills EmailError now that its gate is
            // open.
            IsAlreadyValidated = true;
            ValidateEmail();

            if (!IsFormValid)
            {
                return;
            }

            UpdateBusyState(true);
            UserDialogs.Instance.ShowLoading();
            // The loading dialog and busy state are always reset once the request finishes.
            try
            {
                // Only the names are trimmed; the other fields are sent as typed. WorkZipCode is
                // fixed to "RKS", which PersonalDataViewModel.Country shows as the Kosovo text.
                var req = new UpdatePersonalDataRequestData
                {
                    FirstName = FirstName.Trim(),
                    LastName = LastName.Trim(),
                    DateOfBirth = _dateOfBirth,
                    Email = Email,
                    Gender = Gender,
                    MobilePhone = MobileNumber,
                    ZipCode = ZipCode,
                    City = City,
                    LocalityName = _localityName,
                    Address1 = Address,
                    WorkZipCode = "RKS"
                };

                var userPersonalInfo = await AccountService.UpdatePersonalData(req);

                // Compared against the email the page opened with, because User is not replaced
                // here.
                if (Email != User.Email)
                {
                    await AccountService.SignOut();
                    await (Application.Current as App).ResetNavigationStack();
                }

                // Email and locality name are not part of this comparison, so changing only those
                // logs no event.
                if (IsPersonalDataChanged(req))
                {
                    AnalyticsService.FirebaseAnalytics.LogUserUpdatesFieldInPersonalDataEvent();
                }

                // The returned info goes back to the previous page. PersonalDataViewModel treats
                // it as a signal to reload the user from cache.
                await CoreMethods.PopPageModel(userPersonalInfo);
            }
            catch (ApiException e)
            {
                HandleApiException(e);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                UpdateBusyState(false);
            }
        }

        /// <summary>
        /// Returns true when occupancy is known: either the email is unchanged, with no server
        /// call, or the availability call succeeded. It returns false only when an ApiException was
        /// caught.
        /// </summary>
        private async Task<bool> CheckIfEmailOccupied()
        {
            if (User.Email == Email)
            {
                IsEmailOccupied = false;
                return true;
            }

            // By default false.
            var result = false;

            UpdateBusyState(true);
            
            DialogsService.ShowLoading();
            try
            {
                var emailAvailable = await AccountService.ValidateEmail(Email);

                // The service reports availability, so the flag is its negation. Setting it
                // revalidates the email and raises IsEmailValid.
                IsEmailOccupied = !emailAvailable;

                // If there are no reported errors, data is checked and validated.
                result = true;
            }
            catch (ApiException e)
            {
                HandleApiException(e);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                UpdateBusyState(false);
            }

            return result;
        }

        // Method that compares User object (from the properties of the class)
        // with the UpdatePersonalDataRequestData object . If any of
        // the string values don't match, method returns true.
        private bool IsPersonalDataChanged(UpdatePersonalDataRequestData requestData)
        {
            // Dates are compared as short date strings, so a change in time of day alone is not
            // counted, and two null dates match. Gender is compared through GenderText.
            var personalDataChecks = new List<Tuple<string, string>>
            {
                Tuple.Create(User.FirstName, requestData.FirstName),
                Tuple.Create(User.LastName, requestData.LastName),
                Tuple.Create(User.DateOfBirth.GetValueOrDefault().ToShortDateString(), requestData.DateOfBirth.GetValueOrDefault().ToShortDateString()),
                Tuple.Create(User.GenderText, requestData.GenderText),
                Tuple.Create(User.MobilePhone, requestData.MobilePhone),
                Tuple.Create(User.ZipCode, requestData.ZipCode),
                Tuple.Create(User.City, requestData.City),
                Tuple.Create(User.Address1, requestData.Address1)
            };

            // This is an ordinal string comparison, so a stored " Ann" against the trimmed "Ann"
            // counts as a change, and so does null against an empty string.
            return personalDataChecks.Any(it => it.Item1 != it.Item2);
        }

        #endregion
    }
}
