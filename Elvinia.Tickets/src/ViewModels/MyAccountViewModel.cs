/*
 * Shows the signed-in user's name, the account menu and an unread badge on the notifications row.
 * Every refresh path leads to Refresh: Init, pull to refresh, the one-minute timer and
 * NotificationsChanged. Refresh does nothing when signed out. Otherwise it loads the user, fetches
 * the notifications, sets the badge and sets the app-wide indicator. TurnAutoUpdateOn and
 * TurnAutoUpdateOff share _autoUpdateGeneration and the event subscription, so each On needs a
 * matching Off to stop the timer and drop the handler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Data.Services.Primitives;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Bookings;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.ViewModels.Info;
using Xamarin.Forms;
using MenuItem = Elvinia.Tickets.Models.MenuItem;

namespace Elvinia.Tickets.ViewModels
{
    /// <summary>
    /// Root of the account tab when signed in: the user's name, the account menu and the unread
    /// notifications count. While auto update is on, the user and the count are refreshed every
    /// minute and whenever the notifications change.
    /// </summary>
    public class MyAccountViewModel : ViewModelBase
    {
        /// <summary>
        /// Period of the repeating timer started in TurnAutoUpdateOn.
        /// </summary>
        private static readonly TimeSpan AutoUpdateInterval = TimeSpan.FromMinutes(1);

        private readonly IAccountService AccountService;
        private readonly INotificationService NotificationService;
        /// <summary>
        /// Kept apart from Items so Refresh can set its Counter directly.
        /// </summary>
        private readonly MenuListItemViewModel _notificationsItem;

        private User _user;
        private bool _isRefreshing;
        /// <summary>
        /// Changed by every TurnAutoUpdateOn/Off call, so an older refresh timer stops.
        /// </summary>
        private int _autoUpdateGeneration;

        public MyAccountViewModel(IAccountService accountService, INotificationService notificationService)
        {
            AccountService = accountService;
            NotificationService = notificationService;

            // Built before the list so the same instance is both shown in the menu and updated by
            // Refresh.
            _notificationsItem = new MenuListItemViewModel(MenuItem.MyAccountNotifications);
            Items = new List<MenuListItemViewModel>
            {
                new MenuListItemViewModel(MenuItem.MyAccountTickets),
                new MenuListItemViewModel(MenuItem.MyAccountLoyalty),
                new MenuListItemViewModel(MenuItem.MyAccountWatchlist),
                new MenuListItemViewModel(MenuItem.MyAccountHistory),
                _notificationsItem,
                new MenuListItemViewModel(MenuItem.MyAccountSettings),
                new MenuListItemViewModel(MenuItem.MyAccountInformation),
                new MenuListItemViewModel(MenuItem.MyAccountLogout),
            };

            // Commands are wired once here; each handler reads the item's MenuItem value, not its
            // position in the list.
            ItemSelectedCommand = new ActionCommand<MenuListItemViewModel>(i => MenuItemClick(i.MenuItem));
            HeaderCommand = new ActionCommand(OpenPersonalData);
        }

        public List<MenuListItemViewModel> Items { get; }

        public ICommand ItemSelectedCommand { get; }

        public ICommand HeaderCommand { get; }

        public string FullName => _user?.FullName;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // The first load shows cached data first, then real data.
            RefreshSilently(CacheFetchingMode.ActualCacheThenRealData);
        }

        /// <summary>
        /// The personal data page returns the user when it closes.
        /// </summary>
        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            if (returnedData is User user)
            {
                SetUser(user);
            }
        }

        public void TurnAutoUpdateOn()
        {
            // The timer callback keeps its own generation value. For example, On sets the counter
            // to 1 and Off bumps it to 2, so on the next tick 1 ≠ 2 and the timer stops; calling
            // On again gives 3 and starts a fresh timer, while any tick still holding 1 also
            // stops.
            var generation = ++_autoUpdateGeneration;

            // Removing before adding means repeated On calls leave a single handler.
            NotificationService.NotificationsChanged -= OnNotificationsChanged;
            NotificationService.NotificationsChanged += OnNotificationsChanged;

            // The timer's first tick comes only after a full interval, so an immediate refresh is
            // done here.
            RefreshSilently(CacheFetchingMode.ActualCacheThenRealData);
            Device.StartTimer(AutoUpdateInterval, () =>
            {
                if (generation != _autoUpdateGeneration)
                {
                    return false;
                }

                RefreshSilently(CacheFetchingMode.ActualCacheThenRealData);
                // Returning true keeps Device.StartTimer repeating.
                return true;
            });
        }

        public void TurnAutoUpdateOff()
        {
            _autoUpdateGeneration++;
            NotificationService.NotificationsChanged -= OnNotificationsChanged;
        }

        /// <summary>
        /// Pull to refresh: the user and the notifications are fetched from the server.
        /// </summary>
        protected override async void RetryApiRequestAsync()
        {
            base.RetryApiRequestAsync();

            // IsRefreshing is reset after both success and a shown error, so the spinner always
            // stops.
            IsRefreshing = true;
            try
            {
                await Refresh(CacheFetchingMode.RealData, RequestPriority.UserInitiated);
            }
            catch (Exception ex)
            {
                HandleApiException(ex, ErrorViewType.Toast);
            }
            IsRefreshing = false;
        }

        private void OnNotificationsChanged(object sender, EventArgs e)
        {
            // The event may be raised off the UI thread. The refresh is marshalled to the main
            // thread and uses cache mode only.
            Device.BeginInvokeOnMainThread(() => RefreshSilently(CacheFetchingMode.Cache));
        }

        /// <summary>
        /// This method is async void, so it must swallow every exception itself; an unhandled one
        /// would not reach any caller.
        /// </summary>
        private async void RefreshSilently(CacheFetchingMode cacheMode)
        {
            try
            {
                await Refresh(cacheMode, RequestPriority.Background);
            }
            catch (Exception)
            {
                // Background updates fail quietly; the next one tries again.
            }
        }

        private async Task Refresh(CacheFetchingMode cacheMode, RequestPriority priority)
        {
            // A signed-out user leaves the badge and name as they were.
            if (!AccountService.IsLoggedIn)
            {
                return;
            }

            // A null user from the service keeps the previous one.
            SetUser(await AccountService.GetUser(cacheMode));

            // Only TotalUnreadCount is used; a null result counts as zero unread.
            var notifications = await NotificationService.FetchNotifications(cacheMode, new DataRange(), priority);
            var unreadCount = notifications?.TotalUnreadCount ?? 0;

            // For example, 3 unread shows a counter of 3, while 0 sets null instead of showing
            // zero.
            _notificationsItem.Counter = unreadCount > 0 ? unreadCount : (int?)null;
            // A refresh that outlives sign-out must not bring the indicator back.
            if (Application.Current is App app && AccountService.IsLoggedIn)
            {
                app.ShowMyAccountIndicator = unreadCount > 0;
            }
        }

        private void SetUser(User user)
        {
            // Null is ignored, so FullName never goes back to empty once loaded.
            if (user == null)
            {
                return;
            }

            _user = user;
            OnPropertyChanged(nameof(FullName));
        }

        private async Task OpenPersonalData()
        {
            // PersonalDataViewModel needs the user, so the row does nothing until it is loaded.
            if (_user != null)
            {
                await CoreMethods.PushPageModel<PersonalDataViewModel>(_user);
            }
        }

        private async Task MenuItemClick(MenuItem menuItem)
        {
            // Logout is handled in place and every other item pushes its page; a value with no
            // case does nothing.
            switch (menuItem)
            {
                case MenuItem.MyAccountTickets:
                    await CoreMethods.PushPageModel<MyTicketsViewModel>();
                    break;
                case MenuItem.MyAccountLoyalty:
                    await CoreMethods.PushPageModel<BonusCardViewModel>();
                    break;
                case MenuItem.MyAccountWatchlist:
                    await CoreMethods.PushPageModel<WatchlistViewModel>();
                    break;
                case MenuItem.MyAccountHistory:
                    await CoreMethods.PushPageModel<HistoryViewModel>();
                    break;
                case MenuItem.MyAccountNotifications:
                    await CoreMethods.PushPageModel<NotificationsViewModel>();
                    break;
                case MenuItem.MyAccountSettings:
                    await CoreMethods.PushPageModel<SettingsViewModel>();
                    break;
                case MenuItem.MyAccountInformation:
                    await CoreMethods.PushPageModel<InfoViewModel>();
                    break;
                case MenuItem.MyAccountLogout:
                    await SignOut();
                    break;
            }
        }

        private async Task SignOut()
        {
            // The confirmation has no title; only a Yes answer signs out.
            if (await ShowConfirm(StringResources.MyAccount_LogoutConfirmation, null, StringResources.Common_Yes, StringResources.Common_No))
            {
                // SignOut replaces this tab with the login tab.
                await ExecuteActionSafe(() => AccountService.SignOut());
            }
        }
    }
}
