/*
 * Builds the text for error snackbars. An ApiException of kind ApiErrored shows the API's own
 * message through Common_ErrorMessage, or the unknown-error text when no ApiError is attached; any
 * other exception uses ErrorMessageUtility.
 */
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.ViewModels.Common;
using System;

namespace Elvinia.Tickets.ViewModels
{
    public static class SnackbarErrorMessageUtility
    {
        public static string GetErrorMessage(Exception ex)
        {
            if (ex is ApiException ae && ae.ErrorKind == ErrorKind.ApiErrored)
            {
                if (ae.ApiError == null)
                    return Resources.StringResources.Common_UnknownErrorMessage;

                return string.Format(Resources.StringResources.Common_ErrorMessage, ae.ApiError.Message);
            }

            return ErrorMessageUtility.GetErrorMessage(ex);
        }
    }
}
