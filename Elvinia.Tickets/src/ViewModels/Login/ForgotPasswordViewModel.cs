using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Services;
using System.Threading.Tasks;
using Elvinia.Tickets.ViewModels.Common;
using Acr.UserDialogs;
using Elvinia.Tickets.Resources;

namespace Elvinia.Tickets.ViewModels.Login
{
  /// <summary>
  /// Represents the forgot password page with an entry to insert an email of the account the user wishes to recover
  /// and a button to submit the required web request to recover the account access..
  /// </summary>
  public class ForgotPasswordViewModel : ViewModelBase
  {
    protected readonly IAccountService AccountService;

    /// <summary>
    /// The email containing the account the user wishes to recover.
    /// </summary>
    private string _email;
    /// <summary>
    /// Typing re-runs validation, which only shows errors after the first submit, and refreshes
    /// whether Submit can run.
    /// </summary>
    public string Email
    {
      get => _email;
      set
      {
        if (SetProperty(ref _email, value))
        {
          ValidateEmail();
          SubmitCommand.NotifyCanExecuteChanged();
        }
      }
    }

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
          ValidateEmail();
        }
      }
    }

    private string _emailError;
    public string EmailError
    {
      get => _emailError;
      set => SetProperty(ref _emailError, value);
    }

    /// <summary>
    /// Validates <see cref="Email"/>.
    /// </summary>
    private void ValidateEmail()
    {
      // Errors stay hidden until the first submit attempt, and any earlier error text is left in
      // place.
      if (!IsAlreadyValidated) return;
      if (string.IsNullOrEmpty(Email))
        EmailError = StringResources.ForgotPassword_EmailIsEmpty;
      else if (!ValidationHelper.IsEmailValid(Email))
        EmailError = StringResources.ForgotPassword_EmailInvalid;
      else
        EmailError = null;

    }

    /// <summary>
    /// Gets the value that indicates whether email field for LOGIN or PASSWORD RECOVERY is not empty.
    /// </summary>
    private bool IsEmailNotEmpty => !string.IsNullOrEmpty(Email);

    /// <summary>
    /// Gets the value that indicates whether <see cref="Email"/> is a valid email.
    /// </summary>
    /// <returns><code>true</code> if Email is valid; otherwise <code>false</code>.</returns>
    public bool IsEmailValid => IsEmailNotEmpty && ValidationHelper.IsEmailValid(Email);

    /// <summary>
    /// Gets the value that indicates whether the required form data in  is valid.
    /// </summary>
    /// <returns>True if required entry fields has valid data; otherwise returns false.</returns>
    public bool IsFormValid => IsEmailValid;

    /// <summary>
    /// A command that is executed when the clear button in EntryEditorCell is clicked.
    /// </summary>
    public ActionCommand ClearEmailCommand { get; }

    /// <summary>
    /// A command that is executed when the user attempts to submit the form.
    /// </summary>
    public ActionCommand SubmitCommand { get; }

    public ForgotPasswordViewModel(IAccountService accountService)
    {
      AccountService = accountService;
      ClearEmailCommand = new ActionCommand(ClearEmail);
      // Submit is enabled once any text has been entered; the email format is checked only when it
      // runs.
      SubmitCommand = new ActionCommand(ResetPassword, () => IsEmailNotEmpty);
    }

    public override void Init(object initData)
    {
      base.Init(initData);

      // Init expects a string, normally the email from the login page, so the field starts filled
      // in.
      Email = (string)initData;
    }

    /// <summary>
    /// ClearEmailCommand implementation. Clears the <see cref="Email"/>.
    /// </summary>
    private void ClearEmail()
    {
      Email = string.Empty;
    }

    /// <summary>
    /// SubmitCommand implementation. Perform forgot password submit request.
    /// </summary>
    private async Task ResetPassword()
    {
      // IsBusy blocks a second submit while a request is still running.
      if (IsBusy) return;
      IsAlreadyValidated = true;
      if (!IsFormValid) return;
      UpdateBusyState(true);
      UserDialogs.Instance.ShowLoading();

      bool success = false;

      // Try to send the request
      try
      {
        await AccountService.ResetPassword(Email);
        success = true;
      }
      catch (ApiException ex)
      {
        // Only ApiException is caught; any other exception skips the HideLoading and busy reset
        // below.
        HandleApiException(ex, ErrorViewType.Alert);
      }

      UserDialogs.Instance.HideLoading();
      UpdateBusyState(false);

      // The success alert and pop happen only if the page is still active, so nothing is shown or
      // popped after the user has navigated away.
      if (IsViewModelActive)
        if (success)
        {
          await UserDialogs.Instance.AlertAsync(StringResources.ForgotPassword_Success, StringResources.ForgotPassword);
          await CoreMethods.PopPageModel(false, true);
        }
    }
  }
}
