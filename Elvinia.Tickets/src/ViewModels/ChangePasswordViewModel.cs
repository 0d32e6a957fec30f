/*
 * Drives a change-password form: it checks the current, new and repeated passwords and sends them
 * through the account service. Field errors stay hidden until the first save attempt sets
 * IsAlreadyValidated. After that, every edit re-runs the matching check and sets or clears its
 * error string. Changing NewPassword also re-checks the repeat field, because the match depends on
 * both values. SavePassword uses the busy state to block a second save while one is running, which
 * also toggles SaveCommand, then closes the page on success or maps a server error onto a field or
 * an alert.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Models.Requests;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels
{
    public class ChangePasswordViewModel : ViewModelBase
    {
        protected readonly IAccountService AccountService;

        public ChangePasswordViewModel(IAccountService accountService)
        {
            AccountService = accountService;
            // The command can run only while not busy; UpdateBusyState re-raises its can-execute
            // notification so bound controls follow this flag.
            SaveCommand = new ActionCommand(SavePassword, () => !IsBusy);
        }

        private string _currentPassword;
        private string _newPassword;
        private string _repeatNewPassword;
        /// <summary>
        /// False until the first save; once true it switches on the empty, length and format errors
        /// for all fields.
        /// </summary>
        private bool _isAlreadyValidated;
        private string _currentPasswordError;
        private string _newPasswordError;
        private string _repeatNewPasswordError;

        public string CurrentPassword
        {
            get => _currentPassword;
            set
            {
                // Validation runs only when SetProperty reports that the stored value changed.
                if (SetProperty(ref _currentPassword, value))
                {
                    ValidateCurrentPassword();
                }
            }
        }

        public string NewPassword
        {
            get => _newPassword;
            set
            {
                if (SetProperty(ref _newPassword, value))
                {
                    ValidateNewPassword();
                    // The repeat field is compared against NewPassword, so editing NewPassword can
                    // turn an earlier match into a mismatch or the reverse.
                    ValidateReenteredPassword();
                }
            }
        }

        public string RepeatNewPassword
        {
            get => _repeatNewPassword;
            set
            {
                if (SetProperty(ref _repeatNewPassword, value))
                {
                    ValidateReenteredPassword();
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
                    // Re-validating every field here makes all error messages appear at once when
                    // the first save flips this flag.
                    ValidateAll();
                }
            }
        }

        public string CurrentPasswordError
        {
            get => _currentPasswordError;
            set => SetProperty(ref _currentPasswordError, value);
        }

        public string NewPasswordError
        {
            get => _newPasswordError;
            set => SetProperty(ref _newPasswordError, value);
        }

        public string RepeatNewPasswordError
        {
            get => _repeatNewPasswordError;
            set => SetProperty(ref _repeatNewPasswordError, value);
        }

        private void ValidateAll()
        {
            ValidateCurrentPassword();
            ValidateNewPassword();
            ValidateReenteredPassword();
        }

        private void ValidateCurrentPassword()
        {
            // Before the first save this returns without touching any existing error, so nothing
            // is shown.
            if (!IsAlreadyValidated)
            {
                return;
            }

            // Checks run in the order empty, length, format, and the first failure wins; an empty
            // value reports only the empty message.
            if (string.IsNullOrEmpty(CurrentPassword))
            {
                CurrentPasswordError = StringResources.ChangePassword_CurrentIsEmpty;
            }
            else if (!ValidationHelper.IsPasswordLengthValid(CurrentPassword))
            {
                CurrentPasswordError = StringResources.ChangePassword_PasswordLengthInvalid;
            }
            else if (!ValidationHelper.IsValidPassword(CurrentPassword))
            {
                CurrentPasswordError = StringResources.ChangePassword_PasswordInvalid;
            }
            else
            {
                CurrentPasswordError = null;
            }
        }

        private void ValidateNewPassword()
        {
            if (!IsAlreadyValidated)
            {
                return;
            }

            if (string.IsNullOrEmpty(NewPassword))
            {
                NewPasswordError = StringResources.ChangePassword_NewPasswordIsEmpty;
            }
            else if (!ValidationHelper.IsPasswordLengthValid(NewPassword))
            {
                NewPasswordError = StringResources.ChangePassword_PasswordLengthInvalid;
            }
            else if (!ValidationHelper.IsValidPassword(NewPassword))
            {
                NewPasswordError = StringResources.ChangePassword_PasswordInvalid;
            }
            else
            {
                NewPasswordError = null;
            }
        }

        private void ValidateReenteredPassword()
        {
            var isEmpty = string.IsNullOrEmpty(RepeatNewPassword);
            // A mismatch shows as soon as the repeat field has text, even before the first save,
            // while an empty repeat field is flagged only after it. For example, NewPassword "abc"
            // and RepeatNewPassword "ab" give the mismatch error at once.
            if (!isEmpty && !IsRepeatNewPasswordValid)
            {
                RepeatNewPasswordError = StringResources.ChangePassword_PasswordsInvalid;
            }
            else if (IsAlreadyValidated && isEmpty)
            {
                RepeatNewPasswordError = StringResources.ChangePassword_RepeatNewPasswordIsEmpty;
            }
            else
            {
                RepeatNewPasswordError = null;
            }
        }

        public bool IsCurrentPasswordValid =>
            !string.IsNullOrEmpty(CurrentPassword) &&
            ValidationHelper.IsPasswordLengthValid(CurrentPassword) &&
            ValidationHelper.IsValidPassword(CurrentPassword);

        public bool IsNewPasswordValid =>
            !string.IsNullOrEmpty(NewPassword) &&
            ValidationHelper.IsPasswordLengthValid(NewPassword) &&
            ValidationHelper.IsValidPassword(NewPassword);

        /// <summary>
        /// Null and empty count as equal, so two blank fields match; a blank new password is caught
        /// by IsNewPasswordValid instead.
        /// </summary>
        public bool IsRepeatNewPasswordValid =>
            (NewPassword ?? string.Empty) == (RepeatNewPassword ?? string.Empty);

        /// <summary>
        /// Computed straight from the current values, not from the error strings or
        /// IsAlreadyValidated, so it is accurate whenever SavePassword reads it.
        /// </summary>
        public bool IsFormValid =>
            IsCurrentPasswordValid &&
            IsNewPasswordValid &&
            IsRepeatNewPasswordValid;

        public ActionCommand SaveCommand { get; }

        protected override void UpdateBusyState(bool isBusy)
        {
            base.UpdateBusyState(isBusy);
            SaveCommand.NotifyCanExecuteChanged();
        }

        private async Task SavePassword()
        {
            // Covers calls that reach this method directly while a save is still running, not only
            // through the command's can-execute check.
            if (IsBusy)
            {
                return;
            }

            // On the first save the setter runs ValidateAll so errors appear before the form
            // check; on later saves the value is already true and the setter does not validate
            // again.
            IsAlreadyValidated = true;
            
            if (!IsFormValid)
            {
                return;
            }

            // The busy flag and the loading indicator are set here and reset after the try block,
            // on success or when either catch handles the error.
            UpdateBusyState(true);
            UserDialogs.Instance.ShowLoading();

            try
            {
                var requestData = new ChangePasswordRequestData
                {
                    Password = CurrentPassword,
                    NewPassword = NewPassword,
                    ConfirmPassword = RepeatNewPassword,
                };
                
                await AccountService.ChangePassword(requestData);
                
                // The page is popped only after the service call completes without throwing.
                await CoreMethods.PopPageModel(false, true);
            }
            catch (ApiException ex)
            {
                switch (ex.ErrorKind)
                {
                    // A server-reported password mismatch is shown under the current password
                    // field rather than as an alert.
                    case ErrorKind.PasswordMismatch:
                        CurrentPasswordError = StringResources.ChangePassword_CurrentPasswordInvalid;
                        break;
                    default:
                        HandleApiException(ex, ErrorViewType.Alert);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any other exception goes through the same alert path as unrecognised API errors.
                HandleApiException(ex, ErrorViewType.Alert);
            }

            UserDialogs.Instance.HideLoading();
            UpdateBusyState(false);
        }
    }
}
