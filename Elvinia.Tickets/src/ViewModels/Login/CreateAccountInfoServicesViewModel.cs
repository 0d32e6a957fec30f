/*
 * Collects the optional information-service choices during sign-up. Four toggle commands flip the
 * push-notification, weekly, family-actions and opera flags. NextCommand copies these flags onto
 * the User received in Init and passes that same User to the confirmation page. Only the push flag
 * is seeded from current state; the other three start unchecked.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels.Login
{
    public class CreateAccountInfoServicesViewModel : ViewModelBase
    {
        protected readonly IPushNotificationService PushNotificationService;

        private bool _isPushNotificationsChecked;

        private bool _isWeeklyChecked;

        private bool _isFamilyActionsChecked;

        private bool _isOperaChecked;

        protected User User { get; set; }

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

        public bool IsFamilyActionsChecked
        {
            get => _isFamilyActionsChecked;
            set => SetProperty(ref _isFamilyActionsChecked, value);
        }

        public bool IsOperaChecked
        {
            get => _isOperaChecked;
            set => SetProperty(ref _isOperaChecked, value);
        }

        public ICommand PushNotificationsCommand { get; }

        public ICommand WeeklyCommand { get; }

        public ICommand FamilyActionsCommand { get; }

        public ICommand OperaCommand { get; }

        public ICommand NextCommand { get; }

        public CreateAccountInfoServicesViewModel(IPushNotificationService notificationService)
        {
            PushNotificationService = notificationService;
            // Each toggle command inverts its flag; SetProperty raises the change so bound
            // checkboxes update.
            PushNotificationsCommand = new ActionCommand(() => { IsPushNotificationsChecked = !IsPushNotificationsChecked; });
            WeeklyCommand = new ActionCommand(() => { IsWeeklyChecked = !IsWeeklyChecked; });
            FamilyActionsCommand = new ActionCommand(() => { IsFamilyActionsChecked = !IsFamilyActionsChecked; });
            OperaCommand = new ActionCommand(() => { IsOperaChecked = !IsOperaChecked; });
            NextCommand = new ActionCommand(CreateAccountNextStep);
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // Starts from the device's current push setting, so the confirmation page only changes
            // that setting if the user toggled it here.
            IsPushNotificationsChecked = PushNotificationService.IsEnabled;
            // initData must be the User built on the earlier sign-up pages; a value of another
            // type makes this cast throw.
            User = (User) initData;
        }

        private async Task CreateAccountNextStep()
        {
            // The flags reach User only here; leaving the page without Next leaves User unchanged.
            User.IsPushNotificationAllowed = IsPushNotificationsChecked;
            User.SendNewsletter = IsWeeklyChecked;
            User.FamilyClubAndChildrenActions = IsFamilyActionsChecked;
            User.Opera = IsOperaChecked;
            // The confirmation page casts its initData to User, so a User must be passed here.
            await CoreMethods.PushPageModel<CreateAccountConfirmationViewModel>(User);
        }
    }
}
