using System.Threading.Tasks;
using Acr.UserDialogs;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Data.SharedPreferences;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.ViewModels.Info;
using Xamarin.Essentials;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace Elvinia.Tickets.ViewModels.Login
{
  /// <summary>
  /// Represents the customers sign in page with email and password fields.
  /// </summary>
  public class LoginViewModel : ViewModelBase
  {
    protected readonly IAccountService AccountService;
    protected readonly IPushNotificationService PushNotificationService;
    protected readonly ISnackbarService SnackbarService;
    protected readonly IAppleSignInService AppleSignInService;
    protected readonly IElviniaApiService ApiService;

    public bool IsAppleSignInAvailable
    {
      get
      {
        // Apple sign-in is offered only on iOS 13 or later.
        return DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version.Major >= 13;
      }
    }
    
    public LoginViewModel(IAccountService accountService, IPushNotificationService pushNotificationService, ISnackbarService snackbarService,
                          IAppleSignInService appleSignInService, IElviniaApiService apiService)
    {
      PushNotificationService = pushNotificationService;
      ApiService = apiService;
      AppleSignInService = appleSignInService;

      // The handler is attached to the injected service and is never detached in this class.
      appleSignInService.WebNavigationRequest += AppleSignInService_WebNavigationRequest;

      // The remembered email from the last successful sign-in fills the field before the commands
      // exist; ValidateFields returns early because validation is still off.
      var email = SecureSettings.EmailOfLastLoggedOnUser;
      if (!string.IsNullOrEmpty(email))
        Email = email;

      AccountService = accountService;
      SnackbarService = snackbarService;
      SignInCommand = new ActionCommand(SignIn, () => !IsBusy);
      ForgotPasswordCommand = new ActionCommand(ForgotPassword, () => !IsBusy);
      LoginWithAppleCommand = new ActionCommand(LoginWithApple, () => !IsBusy);
      SignUpCommand = new ActionCommand(SignUp, () => !IsBusy);
      ShowMoreInfoCommand = new ActionCommand(ShowMoreInfo, () => !IsBusy);
    }

    private async void AppleSignInService_WebNavigationRequest(object sender, string e)
    {
      await CoreMethods.PushPageModel<AppleSignInViewModel>(e);
    }

    /// <summary>
    /// Gets or sets the password entry field error text.
    /// </summary>
    private string _passwordErrorText;
    public string PasswordErrorText
    {
      get => _passwordErrorText;
      set => SetProperty(ref _passwordErrorText, value);
    }

    /// <summary>
    /// Gets the email entry field error text.
    /// </summary>
    private string _emailErrorText;
    public string EmailErrorText
    {
      get => _emailErrorText;
      private set => SetProperty(ref _emailErrorText, value);
    }

    /// <summary>
    /// Gets or sets the value that indicates whether the form has ever been validated to display validation errors (after the user attempted to proceed)
    /// Setting <see cref="IsValidationAllowed"/> to false will not result in clearing entry errors.
    /// </summary>
    private bool _isAlreadyValidated;
    private bool IsValidationAllowed
    {
      get => _isAlreadyValidated;
      set => SetProperty(ref _isAlreadyValidated, value);
    }

    private bool _isInvalidCredentials;
    public bool IsInvalidCredentials
    {
      get => _isInvalidCredentials;
      private set => SetProperty(ref _isInvalidCredentials, value);
    }

    /// <summary>
    /// A command that is executed when the user signs in to the application.
    /// </summary>
    public ActionCommand SignInCommand { get; }

    /// <summary>
    /// A command that is executed when the user clicks the "Forgot password?" button in the sign-in form.
    /// </summary>
    public ActionCommand ForgotPasswordCommand { get; }

    /// <summary>
    /// A command that is executed when the user clicks on the apple sign in button.
    /// </summary>
    public ActionCommand LoginWithAppleCommand { get; }

    /// <summary>
    /// A command that is executed when the user clicks the "Registration" button in the sign-in form.
    /// </summary>
    public ActionCommand SignUpCommand { get; }

    /// <summary>
    /// A command that is executed when the user clicks the "Info" button in the sign-in form.
    /// </summary>
    public ActionCommand ShowMoreInfoCommand { get; }

    /// <summary>
    /// The email of the account that user wishes to log-in with.
    /// </summary>
    private string _email;
    public string Email
    {
      get => _email;
      set
      {
        // Validation runs on each edit only after the first sign-in attempt has set
        // IsValidationAllowed.
        if (SetProperty(ref _email, value))
          ValidateFields();
      }
    }

    /// <summary>
    /// The password of the acocunt that the user wishes to log-in with.
    /// </summary>
    private string _password;
    public string Password
    {
      get => _password;
      set
      {
        if (SetProperty(ref _password, value))
          ValidateFields();
      }
    }

    /// <summary>
    /// Gets the value that indicates whether the required data in the sign-in form is valid.
    /// </summary>
    /// <returns>True if required entry fields has valid data; otherwise returns false.</returns>
    private bool IsFormValid => !IsValidationAllowed || string.IsNullOrEmpty(EmailErrorText) && string.IsNullOrEmpty(PasswordErrorText);

    /// <summary>
    /// Validates Email field and Password field.
    /// </summary>
    private void ValidateFields()
    {
      if (!IsValidationAllowed) return;
      EmailErrorText = string.IsNullOrEmpty(Email) ? StringResources.Login_EmailEmptyError : string.Empty;
      PasswordErrorText = string.IsNullOrEmpty(Password) ? StringResources.Login_PasswordEmptyError : string.Empty;
    }

    /// <summary>
    /// This override does not call the base method and only refreshes SignInCommand; whether busy
    /// state changes comes from the base class.
    /// </summary>
    protected override void UpdateBusyState(bool isBusy)
    {
      SignInCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// SignInCommand implementation. Performs the login request on the backend services providing error handling cases depending on the sign-in form.
    /// </summary>
    private async Task SignIn()
    {
      if (IsBusy) return;

      IsValidationAllowed = true;
      ValidateFields();
      if (!IsFormValid) return;

      UpdateBusyState(true);
      DialogsService.ShowLoading(null, MaskType.Black);

      try
      {
        var email = Email;
        await AccountService.SignIn(email, Password);
        // The email is saved only after SignIn succeeds, so a failed attempt never replaces the
        // remembered address.
        SecureSettings.EmailOfLastLoggedOnUser = email;

        DialogsService.HideLoading();

        await CompleteLogin(email, false);
      }
      catch (ApiException ex)
      {
        // Authentication might fail with wrong login credentials, network failure, server issue, invalid response, etc. etc.

        // Handle incorrect credentials error so that we don't display Alert message (bad UX) - we display this error under the password field instead
        //
        // For the other exceptions we can let the global error handling kick in
        if (ex.ErrorKind == ErrorKind.WrongCredentials)
          PasswordErrorText = StringResources.Login_InvalidCredentialsErrorMessage;
        else
          HandleApiException(ex, ErrorViewType.Alert);
      }

      // HideLoading may run twice after success, because it was already called before
      // CompleteLogin.
      DialogsService.HideLoading();
      UpdateBusyState(false);
    }

    /// <summary>
    /// ForgotPasswordCommand implementation. Redirects to sub page ForgotPassword.
    /// </summary>
    private async Task ForgotPassword()
    {
      await CoreMethods.PushPageModel<ForgotPasswordViewModel>(Email);
    }

    public async Task LoginWithApple()
    {
      var account = await AppleSignInService.SignInAsync();
      // A null account, such as a cancelled or failed Apple sign-in, leads to a generic failure
      // alert.
      if (account != null)
      {
        DialogsService.ShowLoading(null, MaskType.Black);

        try
        {
          var response = await ApiService.SignInWithApple(account.UserId, account.Email);
          // A response without a token means no account is linked to this Apple user yet, so
          // registration is offered.
          if (response?.Token != null)
          {
            await AccountService.SignIn(response);
            DialogsService.HideLoading();
            await CompleteLogin(account.Email, false);
          }
          else
          {
            DialogsService.HideLoading();
            var dialogConfig = new ConfirmConfig
            {
              Title = StringResources.SocialNetworkLogin_NotRegisteredYetTitle,
              Message = StringResources.AppleSignIn_NotRegisteredYet,
              OkText = StringResources.Common_Yes,
              CancelText = StringResources.Cancel
            };

            if (await DialogsService.ConfirmAsync(dialogConfig))
            {
              //Register the user with randomly generated password
              var userPassword = Elvinia.Tickets.Helpers.Password.Generate(12, 4);

              User user = new User
              {
                FirstName = account.FirstName,
                LastName = account.LastName,
                Email = account.Email,
                IsPushNotificationAllowed = true,
                IsConnectedToApple = true,
                Opera = false,
                SendNewsletter = false,
                FamilyClubAndChildrenActions = false,
                Password = userPassword,
                AppleUserId = account.UserId
              };

              await CoreMethods.PushPageModel<CreateAccountConfirmationViewModel>(user);
            }
          }
        }
        catch (System.Exception ex)
        {
          System.Console.WriteLine(ex.Message);
          DialogsService.HideLoading();
          await DialogsService.AlertAsync(StringResources.AppleSignIn_RemoveInSettings + "\n[" + ex.Message + "]", StringResources.AppleSignIn_FailedTitle);
        }
      }
      else
      {
        await DialogsService.AlertAsync(StringResources.AppleSignIn_FailedTitle, StringResources.Common_ErrorTitle);
      }
    }

    /// <summary>
    /// Displays sign-in success messages and returns to the previous navigation page.
    /// </summary>
    private async Task CompleteLogin(string email, bool isFacebookLogin)
    {
      AnalyticsService.FirebaseAnalytics.LogUserIsLoggedInEvent(isFacebookLogin);

      // Display success messages
      await CoreMethods.PopPageModel(true, true);
      SnackbarService.ShowSnackbar(string.Format(StringResources.Login_SuccessMessage, email), Color.White, true);

      // Initialize push notifications
      await PushNotificationService.Initialize(true);
    }

    /// <summary>
    /// SignUpCommand implementation. Redirects to sub page CreateAccountMandatoryViewModel.
    /// </summary>
    private async Task SignUp()
    {
      await CoreMethods.PushPageModel<CreateAccountMandatoryViewModel>();
    }

    /// <summary>
    /// ShowMoreInfoCommand implementation. Redirects to main page InfoViewModel.
    /// </summary>
    private async Task ShowMoreInfo()
    {
      await CoreMethods.PushPageModel<InfoViewModel>();
    }
  }
}
