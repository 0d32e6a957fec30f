using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels.Login
{
  /// <summary>
  /// Collects the optional registration details, copies them onto the User passed in through Init,
  /// and passes that same User on to the next registration step.
  /// </summary>
  public class CreateAccountOptionalViewModel : ViewModelBase
  {
    protected readonly ISnackbarService SnackbarService;

    /// <summary>
    /// Entitiy data for user.
    /// </summary>
    protected User User { get; set; }

    /// <summary>
    /// Gender picker items
    /// </summary>
    public List<PickerItemViewModel> GenderItems { get; }

    /// <summary>
    /// The customer date of birth value.
    /// </summary>
    private DateTime? _dateOfBirth;
    public DateTime? DateOfBirth
    {
      get => _dateOfBirth;
      set
      {
        SetProperty(ref _dateOfBirth, value);
        // A null date is shown as the short date of DateTime.MinValue, because GetValueOrDefault
        // falls back to the default DateTime.
        DateOfBirthView = value.GetValueOrDefault().ToShortDateString();
      }
    }

    /// <summary>
    /// The customer date of birth view value. (DateOfBirth Picker cannot be in the same page with StackLayout in ios or it cause crash. This is a silly hack for that)
    /// </summary>
    private string _dateOfBirthView;
    public string DateOfBirthView
    {
      get => _dateOfBirthView;
      set => SetProperty(ref _dateOfBirthView, value);
    }

    /// <summary>
    /// The user selected gender item.
    /// </summary>
    private PickerItemViewModel _selectedGender;
    public PickerItemViewModel SelectedGender
    {
      get => _selectedGender;
      set => SetProperty(ref _selectedGender, value);
    }

    /// <summary>
    /// Computes the <see cref="Elvinia.Tickets.Data.Models.Gender"/> field from SelectedGender picker item.
    /// </summary>
    private Gender Gender => (Gender?)(SelectedGender?.AssociatedData) ?? Gender.Undefined;

    /// <summary>
    /// The customer mobile number.
    /// </summary>
    private string _mobileNumber;
    public string MobileNumber
    {
      get => _mobileNumber;
      set
      {
        // Validity flags are only re-raised when the value really changes, so bound error labels
        // update while typing once validation is on.
        if (SetProperty(ref _mobileNumber, value))
        {
          OnPropertyChanged(nameof(IsMobileNumberValid));
          OnPropertyChanged(nameof(IsFormValid));
        }
      }
    }

    /// <summary>
    /// The customer country.
    /// </summary>
    public const string CountryCode = "RKS";
    private string _country;
    public string Country
    {
      get => _country;
      set => SetProperty(ref _country, value);
    }

    /// <summary>
    /// The ZIP code of customers location.
    /// </summary>
    private string _zipCode;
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

    /// <summary>
    /// The location (city) of customer.
    /// </summary>
    private string _city;
    public string City
    {
      get => _city;
      set => SetProperty(ref _city, value);
    }

    /// <summary>
    /// The customer address.
    /// </summary>
    private string _address;
    public string Address
    {
      get => _address;
      set => SetProperty(ref _address, value);
    }

    /// <summary>
    ///Zip Codes length in Kosovo.
    /// </summary>
    public static int ZipCodeNumbersCount => 5;

    /// <summary>
    ///Maximum number of digits in a mobile number.
    /// </summary>
    public static int MaxMobileNumberDigitCount => 15;

    /// <summary>
    /// The error text related to a <see cref="MobileNumber"/> (personal contact number) entry field in customers registration form.
    /// </summary>
    public string MobileNumberError => string.Format(StringResources.CreateAccount_MobileNumberInvalid, MaxMobileNumberDigitCount);

    /// <summary>
    /// The error text related to a <see cref="ZipCode"/> entry field in customers registration form.
    /// </summary>
    public string ZipCodeError => string.Format(StringResources.CreateAccount_ZipCodeInvalid, ZipCodeNumbersCount);

    /// <summary>
    /// Gets or sets the value that indicates whether the form has ever been validated to display validation errors (after the user attempted to proceed)
    /// Setting <see cref="IsAlreadyValidated"/> to false will not result in clearing entry errors.
    /// </summary>
    private bool _isAlreadyValidated;
    public bool IsAlreadyValidated
    {
      get => _isAlreadyValidated;
      set
      {
        if (SetProperty(ref _isAlreadyValidated, value))
        {
          OnPropertyChanged(nameof(IsMobileNumberValid));
          OnPropertyChanged(nameof(IsZipCodeValid));
          OnPropertyChanged(nameof(IsFormValid));
        }
      }
    }

    /// <summary>
    /// Gets the value that indicates whether <see cref="MobileNumber"/> is a valid customer phone number.
    /// </summary>
    /// <returns><code>true</code> is customer mobile number is empty or valid; otherwise <code>false</code>.</returns>
    public bool IsMobileNumberValid => !IsAlreadyValidated || string.IsNullOrEmpty(MobileNumber) || MobileNumber.Length <= MaxMobileNumberDigitCount;

    /// <summary>
    /// Gets the value that indicates whether <see cref="ZipCode"/> is in a valid format for customers location.
    /// </summary>
    /// <returns><code>true</code> is customer location Zip code is empty or valid; otherwise <code>false</code>.</returns>
    public bool IsZipCodeValid => !IsAlreadyValidated || string.IsNullOrEmpty(ZipCode) || ZipCode.Length == ZipCodeNumbersCount;

    /// <summary>
    /// Gets the value that indicates whether the entry fields in customers registration form are valid.
    /// </summary>
    /// <returns>True if data format in entry fields are valid; otherwise returns false.</returns>
    public bool IsFormValid => IsMobileNumberValid && IsZipCodeValid;

    /// <summary>
    /// The maximum customer birth-date value.
    /// </summary>
    public static DateTime MaxBirthDate => DateTime.Today.AddYears(-3);

    /// <summary>
    /// The initial customer birth-date value.
    /// </summary>
    public static DateTime InitialBirthDate => DateTime.Today.AddYears(-5);

    /// <summary>
    /// The value that indicates whether the customer address fields are visible to the user
    /// </summary>
    public bool _isCityVisible;
    public bool IsCityVisible
    {
      get => _isCityVisible;
      set => SetProperty(ref _isCityVisible, value);
    }

    /// <summary>
    /// A command that is executed when the user clicks the "PROCEED" button in the registration form.
    /// </summary>
    public ICommand NextCommand { get; }

    public ICommand SelectLocalityCommand { get; }

    public CreateAccountOptionalViewModel(ISnackbarService snackbarService)
    {
      this.SnackbarService = snackbarService;

      GenderItems = new List<PickerItemViewModel>
      {
        new PickerItemViewModel(StringResources.Gender_Male, Gender.Male),
        new PickerItemViewModel(StringResources.Gender_Female, Gender.Female)
      };

      Country = StringResources.Kosovo;
      NextCommand = new ActionCommand(CreateAccountNextStep);
      SelectLocalityCommand = new ActionCommand(() => CoreMethods.PushPageModel<LocalitySelectionViewModel>(true));

      IsCityVisible = true;
    }

    public override void Init(object initData)
    {
      base.Init(initData);

      // Init must receive a User; any other initData makes this cast throw, and a null value fails
      // later when the fields are copied in CreateAccountNextStep.
      User = (User)initData;
    }

    public override void ReverseInit(object returnedData)
    {
      base.ReverseInit(returnedData);
      if (returnedData is CityItemViewModel city)
      {
        City = city.Nume;
        User.LocalityName = city.LocalityName;
      }
    }

    /// <summary>
    /// NextCommand implementation. Perform customers mandatory registration steps on the backend and proceed with registration
    /// </summary>
    private async Task CreateAccountNextStep()
    {
      // Turning validation on first raises the change notifications, so errors become visible even
      // when the form then stops here.
      IsAlreadyValidated = true;
      if (!IsFormValid)
        return;

      User.DateOfBirth = DateOfBirth;
      User.Gender = Gender;
      User.MobilePhone = MobileNumber;
      // WorkZipCode gets the fixed country code "RKS", not a ZIP entered by the user.
      User.WorkZipCode = CountryCode;
      User.ZipCode = ZipCode;
      User.City = City;
      User.Address1 = Address;
      User.Country = Country;

      // Proceed with registration
      await CoreMethods.PushPageModel<CreateAccountInfoServicesViewModel>(User);
    }
  }
}
