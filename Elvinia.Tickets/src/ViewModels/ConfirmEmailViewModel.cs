/*
 * Collects an email address entered twice and returns it to the previous page. Each edit re-runs
 * validation. A case-insensitive mismatch is flagged as soon as the confirmation field has text,
 * while empty and format errors appear only after the first submit attempt sets
 * IsAlreadyValidated. Submit is disabled until both fields are non-empty and equal ignoring case,
 * and a valid submit pops the page with Email. While the page is visible, order timer events send
 * the user back to the seat plan or to session details.
 */
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Extensions.FreshMvvm;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using System;
using System.Threading.Tasks;

namespace Elvinia.Tickets.ViewModels
{
    public class ConfirmEmailViewModel : ViewModelBase
    {
        #region Services

        private readonly IOrderService OrderService;

        #endregion

        private string _email;
        public string Email
        {
            get { return _email; }
            set
            {
                // Both field setters validate and refresh SubmitEmailCommand only when the value
                // actually changes.
                if (SetProperty(ref _email, value))
                {
                    ValidateEmail();
                    SubmitEmailCommand.NotifyCanExecuteChanged();
                }
            }
        }

        private string _emailConfirm;

        public string EmailConfirm
        {
            get { return _emailConfirm; }
            set
            {
                if (SetProperty(ref _emailConfirm, value))
                {
                    ValidateEmail();
                    SubmitEmailCommand.NotifyCanExecuteChanged();
                }
            }
        }

        private bool _isAlreadyValidated;
        public bool IsAlreadyValidated
        {
            get { return _isAlreadyValidated; }
            set
            {
                // Turning this on runs the full validation once. Later submits leave it unchanged,
                // so from then on validation runs only through field edits.
                if (SetProperty(ref _isAlreadyValidated, value))
                {
                    ValidateEmail();
                }
            }
        }

        private string _emailError;
        public string EmailError
        {
            get { return _emailError; }
            set { SetProperty(ref _emailError, value, nameof(EmailError)); }
        }

        private string _emailConfirmError;

        public string EmailConfirmError
        {
            get { return _emailConfirmError; }
            set { SetProperty(ref _emailConfirmError, value, nameof(EmailConfirmError)); }
        }

        #region Validate Email

        /// <summary>
        /// The live mismatch check runs first and returns early, so on that path only
        /// EmailConfirmError is set and EmailError keeps its previous value.
        /// </summary>
        private void ValidateEmail()
        {
            if (IsEmailConfirmNotEmpty)
            {
                if(!string.Equals(Email, EmailConfirm, StringComparison.OrdinalIgnoreCase))
                {
                    EmailConfirmError = Resources.StringResources.ConfirmEmail_EmailsDoNotMatch;
                    return;
                }
            }

            EmailConfirmError = null;

            // Before the first submit, only the mismatch error can appear.
            if (!IsAlreadyValidated)
            {
                return;
            }

            // Each later check stops at the first failure, so one run sets at most one new
            // message, and passing every check clears both.
            if (string.IsNullOrEmpty(Email))
            {
                EmailError = Resources.StringResources.ConfirmEmail_EmptyEmailMessage;
                return;
            }

            if (string.IsNullOrEmpty(EmailConfirm))
            {
                EmailConfirmError = Resources.StringResources.ConfirmEmail_EmptyEmailMessage;
                return;
            }

            if (!ValidationHelper.IsEmailValid(Email))
            {
                EmailError = Resources.StringResources.ConfirmEmail_InvalidEmailMessage;
                return;
            }

            if (!ValidationHelper.IsEmailValid(EmailConfirm))
            {
                EmailConfirmError = Resources.StringResources.ConfirmEmail_InvalidEmailConfirmMessage;
                return;
            }

            if (!Email.Equals(EmailConfirm, StringComparison.OrdinalIgnoreCase))
            {
                EmailConfirmError = Resources.StringResources.ConfirmEmail_EmailsDoNotMatch;
                return;
            }

            EmailError = EmailConfirmError = null;
        }

        private bool IsEmailNotEmpty => !string.IsNullOrEmpty(Email);
        public bool IsEmailValid => IsEmailNotEmpty && ValidationHelper.IsEmailValid(Email);

        private bool IsEmailConfirmNotEmpty => !string.IsNullOrEmpty(EmailConfirm);

        public bool IsEmailConfirmValid => IsEmailConfirmNotEmpty && ValidationHelper.IsEmailValid(EmailConfirm);
        /// <summary>
        /// This adds a ValidationHelper format check on each field to the three conditions the
        /// submit command already requires.
        /// </summary>
        public bool IsFormValid => IsEmailValid && IsEmailConfirmValid && Email.Equals(EmailConfirm, StringComparison.OrdinalIgnoreCase);

        #endregion


        public ConfirmEmailViewModel(IOrderService orderService)
        {
            OrderService = orderService;
            ClearEmailCommand = new ActionCommand(ClearEmail);
            ClearEmailConfirmCommand = new ActionCommand(ClearEmailConfirm);
            // The command compares ignoring case, as IsFormValid does, so addresses that differ
            // only in case enable Submit.
            SubmitEmailCommand = new ActionCommand(
                SubmitEmail,
                () => IsEmailNotEmpty && 
                    IsEmailConfirmNotEmpty && 
                    Email.Equals(EmailConfirm, StringComparison.OrdinalIgnoreCase)
                );
        }

        #region Properties

        public Common.ActionCommand ClearEmailCommand { get; }
        public Common.ActionCommand ClearEmailConfirmCommand { get; }
        public Common.ActionCommand SubmitEmailCommand { get; }

        #endregion

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            OrderService.TimerEventHandled += OnTimerEventHandled;
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            OrderService.TimerEventHandled -= OnTimerEventHandled;
        }

        private void ClearEmail()
        {
            Email = string.Empty;
        }

        private void ClearEmailConfirm()
        {
            EmailConfirm = string.Empty;
        }

        private async Task SubmitEmail()
        {
            // The flag is set first so that every pending error shows, even when the form then
            // fails.
            IsAlreadyValidated = true;

            if (!IsFormValid)
            {
                return;
            }

            // The value returned is Email, not the confirmation field.
            await CoreMethods.PopPageModel(Email);
        }

        private void ClearError()
        {
            EmailError = string.Empty;
        }

        private void OnTimerEventHandled(object sender, TimerType e)
        {
            // Timer types other than the three handled here are ignored.
            switch (e)
            {
                case TimerType.SelectionIsOver:
                    GoBackToSeatPlan(e);
                    break;

                case TimerType.PaymentIsOver:
                case TimerType.PaymentCancelled:
                    GoBackToSessionDetails();
                    break;
            }
        }

        /// <summary>
        /// Removes the checkout page from the stack, then pops and passes the timer type as the
        /// result.
        /// </summary>
        private void GoBackToSeatPlan(TimerType timerType)
        {
            CoreMethods.RemoveFromNavigation<CheckoutViewModel>();

            this.ResetPreviousModel();
            CoreMethods.PopPageModel(timerType);
        }

        /// <summary>
        /// Stops the order timers and tries to cancel the order, then removes the checkout, seat
        /// plan and purchase pages so the pop lands below them. The ReverseInitNavigationParameters
        /// value is handed to the page that is returned to.
        /// </summary>
        private void GoBackToSessionDetails()
        {
            OrderService.StopOrderTimers();
            OrderService.TryCancelCurrentOrder();

            CoreMethods.RemoveFromNavigation<CheckoutViewModel>();
            CoreMethods.RemoveFromNavigation<SeatPlanViewModel>();
            CoreMethods.RemoveFromNavigation<PurchaseTicketsViewModel>();

            this.ResetPreviousModel();
            CoreMethods?.PopPageModel(new ReverseInitNavigationParameters());
        }
    }
}
