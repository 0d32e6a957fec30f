/*
 * Backs two switches for the signed-in user: device push notifications through
 * IPushNotificationService and the newsletter through IAccountService. Init shows the push state
 * at once, then loads the user to set the newsletter switch and keeps that user for later updates.
 * Each command flips its switch before calling the service, so the control reacts immediately. It
 * then shows the loading dialog and, on failure, restores a switch state and reports the error.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Requests;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Plugin.PushNotification;

namespace Elvinia.Tickets.ViewModels
{
    /// <summary>
    /// Push notification and newsletter switches of the signed-in user. Each switch is flipped at
    /// once and set back when the change fails.
    /// </summary>
    public class InfoServicesViewModel : ViewModelBase
    {
        protected readonly IAccountService AccountService;
        protected readonly IPushNotificationService PushNotificationService;

        /// <summary>
        /// _user stays null when loading fails, and ChangeWeekly then sends null for the other
        /// consent flags.
        /// </summary>
        private User _user;
        private bool _isLoading;
        private bool _isPushNotificationsChecked;
        private bool _isWeeklyChecked;

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public bool IsPushNotificationsChecked
        {
            get => _isPushNotificationsChecked;
            set => SetProperty(ref _isPushNotificationsChecked, value);
        }

        public bool IsWeeklyChecked
        {
            get => _isWeeklyChecked;
            set => SetProperty(ref _isWeeklyChecked, value);
        }

        public ICommand PushNotificationsCommand { get; }

        public ICommand WeeklyCommand { get; }

        public InfoServicesViewModel(IAccountService accountService, IPushNotificationService pushNotificationService)
        {
            AccountService = accountService;
            PushNotificationService = pushNotificationService;

            PushNotificationsCommand = new ActionCommand(ChangePushNotifications);
            WeeklyCommand = new ActionCommand(ChangeWeekly);
        }

        /// <summary>
        /// As an async void method, Init returns at the first await, before the user arrives;
        /// IsLoading marks that span.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            IsPushNotificationsChecked = PushNotificationService.IsEnabled;

            IsLoading = true;
            try
            {
                _user = await AccountService.GetUser();
                // A missing user or a missing newsletter flag shows the switch off.
                IsWeeklyChecked = _user?.SendNewsletter == true;
            }
            catch (Exception ex)
            {
                HandleApiException(ex, ErrorViewType.Alert);
            }
            IsLoading = false;
        }

        private async Task ChangePushNotifications()
        {
            // The new value is the opposite of the bound value before the tap, not a value read
            // from the control.
            var isEnabled = !IsPushNotificationsChecked;
            IsPushNotificationsChecked = isEnabled;

            DialogsService.ShowLoading();
            try
            {
                await PushNotificationService.ChangeIsEnabled(isEnabled);
                DialogsService.HideLoading();
            }
            catch (Exception ex)
            {
                // The switch is reset to what the service reports rather than inverted, so it
                // shows the real state even if the change partly happened.
                IsPushNotificationsChecked = PushNotificationService.IsEnabled;
                await HandleApiExceptionAsync(ex);

                // A denied permission can only be granted in the system settings.
                if (ex is PushNotificationException pushException && pushException.ErrorType == PushNotificationErrorType.PermissionDenied)
                {
                    await PushNotificationService.LaunchSystemNotificationSettings();
                }
            }
        }

        private async Task ChangeWeekly()
        {
            var isChecked = !IsWeeklyChecked;
            IsWeeklyChecked = isChecked;

            DialogsService.ShowLoading();
            try
            {
                // The other consent flags are sent unchanged.
                var result = await AccountService.UpdateInfoServices(new UpdateInfoServicesRequestData
                {
                    SendNewsletter = isChecked,
                    Opera = _user?.Opera,
                    FamilyClubAndChildrenActions = _user?.FamilyClubAndChildrenActions,
                });
                // The server's answer wins; when there is no result or no flag, the requested
                // value is kept.
                IsWeeklyChecked = result?.SendNewsletter ?? isChecked;
                DialogsService.HideLoading();
            }
            catch (Exception ex)
            {
                // The previous value is restored by inverting the requested one: a tap that asked
                // for true is set back to false.
                IsWeeklyChecked = !isChecked;
                await HandleApiExceptionAsync(ex);
            }
        }
    }
}
