/*
 * Drives the movies screen. It owns three tabs (top, now playing and upcoming), the shared filters
 * and the favorites tracker, and registers all of them as child view models. SelectedTabIndex
 * moves the active flag from the old tab to the new one, which can start the new tab's load, and
 * raises SelectedTabChanged. Filter commands go to the tabs that use that filter, and a user
 * refresh in any tab restarts filter reloading. Setting NeedsReload queues a filter update and
 * reloads every tab. While the view is shown, the screen follows the account's bonus card state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using BaseTools.Core.Common;
using Elvinia.Tickets.Data.SharedPreferences;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.Views.Controls;
using FreshMvvm;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace Elvinia.Tickets.ViewModels
{
    public class MoviesViewModel : ViewModelBase, INeedsReloadViewModel
    {
        protected readonly IAccountService AccountService;
        protected readonly IPushNotificationService PushNotificationService;
        protected readonly IStoreReviewService StoreReviewService;

        private bool _needsReload = false;
        public bool NeedsReload
        {
            get => _needsReload;
            set
            {
                // Works as a trigger: setting it to true queues a filter update, reloads all three
                // tabs and then sets it back to false; that reset raises a change but does not
                // reload again, because the guard needs true.
                if (SetProperty(ref _needsReload, value) && NeedsReload)
                {
                    Filters.EnqueueUpdate();
                    foreach (var tab in TabItems) tab.ReloadItems();
                    NeedsReload = false;
                }
            }
        }

        private bool _isBonusCardActive = false;
        public bool IsBonusCardActive
        {
            get => _isBonusCardActive;
            set => SetProperty(ref _isBonusCardActive, value);
        }

        public List<MoviesTabViewModel> TabItems { get; }
        
        /// <summary>
        /// Starts at 1, the now playing tab; this initializer does not set that tab's IsTabActive,
        /// only later assignments do.
        /// </summary>
        private int _selectedTabIndex = 1;

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // Both indices are captured before SetProperty overwrites the field.
                var oldValue = _selectedTabIndex;
                var newValue = value;
                if (SetProperty(ref _selectedTabIndex, value))
                {
                    OnPropertyChanged(nameof(IsTopMoviesTabActive));
                    OnPropertyChanged(nameof(IsNowPlayingTabActive));
                    OnPropertyChanged(nameof(IsUpcomingMoviesTabActive));
                }

                // These steps run even when the value is unchanged. Assigning 1 while at 1 sets
                // tab 1 inactive, then active again, and raises SelectedTabChanged once more.
                // Indices outside 0 to 2, such as -1, are skipped.
                if (oldValue > -1 && oldValue < TabItems.Count)
                    TabItems[oldValue].IsTabActive = false;

                if (newValue > -1 && newValue < TabItems.Count)
                {
                    TabItems[newValue].IsTabActive = true;
                    SelectedTabChanged?.Invoke(this, newValue);
                }
            }
        }


        /// <summary>
        /// The indices follow the TabItems order: 0 top, 1 now playing, 2 upcoming.
        /// </summary>
        public bool IsTopMoviesTabActive => SelectedTabIndex == 0;

        public bool IsNowPlayingTabActive => SelectedTabIndex == 1;

        public bool IsUpcomingMoviesTabActive => SelectedTabIndex == 2;

        public event EventHandler<int> SelectedTabChanged;

        /// <summary>
        /// Read from App on each access; this screen does not create its own filters.
        /// </summary>
        public SimpleFiltersViewModel Filters => App.SimpleFiltersViewModel;

        public FavoritesStatusTrackerViewModel FavoritesTracker { get; }
        public ICommand LocationFilterChangedCommand { get; }
        public ICommand DateFilterChangedCommand { get; }
        public ICommand TopDateFilterChangedCommand { get; }
        public ICommand MonthFilterChangedCommand { get; }
        public ICommand ShowBonusCardPopupCommand { get; }

        public bool isPushEnabled { get; set; }

        public MoviesViewModel(
            IAccountService accountService,
            FavoritesStatusTrackerViewModel favoritesStatusTracker,
            IPushNotificationService pushNotificationService,
            IStoreReviewService storeReviewService
            )
        {
            PushNotificationService = pushNotificationService;
            AccountService = accountService;
            StoreReviewService = storeReviewService;

            FavoritesTracker = favoritesStatusTracker;
            // Added before the filters and tabs, so it comes first among the children.
            ChildrenViewModels.Add(FavoritesTracker);
            // Not awaited, so it continues in the background while construction goes on.
            CheckNotification();
            var topMoviesViewModel = new TopMoviesViewModel(this, AccountService);
            var nowPlayingViewModel = new NowPlayingViewModel(this, AccountService);
            var upcomingMoviesViewModel = new UpcomingMoviesViewModel(this, AccountService);
           
            TabItems = new List<MoviesTabViewModel>
                {topMoviesViewModel, nowPlayingViewModel, upcomingMoviesViewModel};
            // A reload asked for in any tab restarts the shared filters rather than only that tab.
            foreach (var item in TabItems)
                item.ReloadRequested += OnRefreshingRequestedByUser;

            // Only the two tabs whose requests read SelectedLocation are told; upcoming passes no
            // location.
            LocationFilterChangedCommand = new Command(() =>
            {
                topMoviesViewModel.OnFiltersChanged();
                nowPlayingViewModel.OnFiltersChanged();
            });
            // The two date filters share their date, so a change in either reloads both tabs; a
            // tab whose filters did not change skips the reload.
            TopDateFilterChangedCommand = new Command(() =>
            {
                topMoviesViewModel.OnFiltersChanged();
                nowPlayingViewModel.OnFiltersChanged();
            });
            // The plain date filter reuses the same command object.
            DateFilterChangedCommand = TopDateFilterChangedCommand;
            // Upcoming keeps the base filter check, so every month command reloads it.
            MonthFilterChangedCommand = new Command(upcomingMoviesViewModel.OnFiltersChanged);
            ShowBonusCardPopupCommand = new ActionCommand(async () =>
            {
                await PopupNavigation.Instance.PushAsync(new BonusCardPopup());
            });
            // Filters and tabs are added after the tracker, with the tabs in TabItems order.
            ChildrenViewModels.Add(Filters);
            ChildrenViewModels.AddRange(TabItems);
        }
        async void CheckNotification() {
            // The user's stored setting is respected; when it is on, the real registration state
            // is read after a 15 second wait and then sent to the push service.
            if (!Settings.IsPushNotificationsEnabled) return;
            await Task.Delay(15000);
            isPushEnabled = DependencyService.Get<INotificationsInterface>().registeredForNotifications();
            await PushNotificationService.ChangeIsEnabled(isPushEnabled);
        }

        public override async void Init(object initData)
        {
            base.Init(initData);
            // Push initialization is awaited before any review request is made.
            await PushNotificationService.Initialize();

            
            if (StoreReviewService.IsSupported)
                await StoreReviewService.RequestReview(Device.RuntimePlatform == Device.iOS ? "APP_STORE_APP_ID" : "your.android.package.id");
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // The handler is attached only after the first read completes, so a change raised
            // during that await is not received.
            IsBonusCardActive = await AccountService.GetIsBonusCardActive();
            AccountService.IsBonusCardActiveChanged += OnIsBonusCardActiveChanged;
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            // Detaches the handler added on appearing, so a hidden view stops following the bonus
            // card state.
            AccountService.IsBonusCardActiveChanged -= OnIsBonusCardActiveChanged;
        }

        private void OnIsBonusCardActiveChanged(object sender, Xamarin.Forms.Internals.EventArg<bool> e)
        {
            IsBonusCardActive = e.Data;
        }

        private void OnRefreshingRequestedByUser(object sender, EventArgs e)
        {
            // The sender is ignored: whichever tab asks, the shared filters are reloaded.
            Filters.StartReloading();
        }
    }
}
