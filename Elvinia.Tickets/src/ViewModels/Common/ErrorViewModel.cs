using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Resources;
using System;
using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels.Common
{
    /// <summary>
    /// Error state for one operation. HasError depends only on Exception, so null clears it.
    /// </summary>
    public class ErrorViewModel : ObservableObject
    {
        private string _errorMessage;
        private Exception _exception;

        /// <summary>
        /// Gets error message that should be displayed to user
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set { SetProperty(ref _errorMessage, value); }
        }

        /// <summary>
        /// Gets exception that occurred during processing
        /// </summary>
        public Exception Exception
        {
            get { return _exception; }
            private set { SetProperty(ref _exception, value); }
        }

        /// <summary>
        /// Gets flag indicating exception presence
        /// </summary>
        public bool HasError => _exception != null;

        /// <summary>
        /// Gets command that allows user to retry the action, that caused failure
        /// </summary>
        public ICommand RetryCommand { get; set; }

        public virtual void DisplayError(Exception ex)
        {
            this.Exception = ex;
            this.ErrorMessage = ErrorMessageUtility.GetErrorMessage(ex);
            // HasError is computed, so its change is raised by hand on every call.
            OnPropertyChanged(nameof(HasError));
        }

        public void ClearError()
        {
            DisplayError(null);
        }
    }
}
