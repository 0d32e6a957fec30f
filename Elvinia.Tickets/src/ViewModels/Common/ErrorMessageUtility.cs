/*
 * Turns an exception into a user-facing message taken from the string resources. GetErrorMessage
 * returns null for a null exception. Otherwise it starts from the generic unknown-error text and
 * lets the API-specific or push-specific helper replace it when the runtime type matches. Any
 * other exception keeps the generic text.
 */
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using System;

namespace Elvinia.Tickets.ViewModels.Common
{
    public static class ErrorMessageUtility
    {
		#region Methods

		public static string GetErrorMessage(Exception ex)
        {
            string errorMessage = null;
            if (ex != null)
            {
                // This default stays in place for exception types neither branch recognises, such
                // as a plain InvalidOperationException.
                errorMessage = StringResources.Common_UnknownErrorMessage;

                ApiException apiException = ex as ApiException;
                if (apiException != null)
                {
                    errorMessage = GetApiExceptionMessage(apiException);
                }

                PushNotificationException pushException = ex as PushNotificationException;
                if(pushException != null)
                {
                    errorMessage = GetPushNotificationErrorMessage(pushException);
                }
            }

            return errorMessage;
        }

		#endregion



		#region Utils

		private static string GetPushNotificationErrorMessage(PushNotificationException ex)
        {
            string errorMessage = StringResources.Notifications_PushNotificationsError;

            // Only a denied permission gets its own text; every other push error type shares the
            // general push-notification message.
            if (ex.ErrorType == Plugin.PushNotification.PushNotificationErrorType.PermissionDenied)
                errorMessage = StringResources.Notifications_PushNotificationsDisabled;

            return errorMessage;
        }

        private static string GetApiExceptionMessage(ApiException ex)
        {
            string errorMessage;

            switch (ex.ErrorKind)
            {
                // Timeouts share the no-internet message, so the user sees the same text for both.
                case ErrorKind.NoInternet:
                case ErrorKind.Timeout:
                    errorMessage = StringResources.Common_NoInternetConnection;
                    break;
                case ErrorKind.Communication:
                    errorMessage = StringResources.Common_NetworkError;
                    break;
                // RemoteError inserts the server's ApiError.Message into the format string;
                // without an ApiError the generic unknown-error text is used instead.
                case ErrorKind.RemoteError:
                    errorMessage = ex.ApiError != null
                        ? string.Format(StringResources.Common_ErrorMessage, ex.ApiError.Message)
                        : StringResources.Common_UnknownErrorMessage;
                    break;
                case ErrorKind.UserNotActivated:
                    errorMessage = StringResources.Login_UserNotActivateAccount;
                    break;
                default:
                    errorMessage = StringResources.Common_UnknownErrorMessage;
                    break;
            }

            return errorMessage;
        }

        #endregion
    }
}
