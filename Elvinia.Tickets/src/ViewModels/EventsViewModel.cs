/*
 * Lists events filtered by the location and month chosen in the app-wide SimpleFiltersViewModel,
 * wrapping each event in an EventsItemViewModel with its own favorites status. Loading is manual:
 * the filter-changed command reloads, a user reload starts the filters reloading, and setting
 * NeedsReload queues a filter update and resets the list. Favorites statuses are tracked while the
 * page is shown, and the bonus card flag is read on appearing and kept current through an
 * AccountService event while visible. Opening an item pushes EventDetailsViewModel with the Event
 * model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.Views.Controls;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Elvinia.Tickets.ViewModels
{
    /// <summary>
    /// One event row; dates and poster are captured at construction, while IsFavoriteAvailable
    /// reads login state on every access.
    /// </summary>
    public class EventsItemViewModel : BaseTools.Core.Common.ObservableObject
    {
        protected readonly IAccountService AccountService;

        #region fields
        #endregion
        #region commands

        #endregion
        #region properties
        public Event Model { get; }
        public string EventTitle => Model.Title;
        public string Dates { get; }
        public string PosterImage { get; }
        public bool IsFavoriteAvailable => AccountService.IsLoggedIn;
        public System.Windows.Input.ICommand Command { get; set; }
        public ItemFavoritesStatus FavoritesStatus { get; }
        #endregion
        #region ctors
        public EventsItemViewModel(Event model, IAccountService accountService)
        {
            Model = model;
            AccountService = accountService;
            FavoritesStatus = new ItemFavoritesStatus(model, AccountService);
            PosterImage = Model.Poster;
            Dates = model?.GetEventFormattedDates();
        }
        #endregion
        #region methods

        #endregion
    }

    public class EventsViewModel : CollectionViewModel<Event, EventsItemViewModel>, INeedsReloadViewModel
    {
        #region fields
        protected readonly IAccountService AccountService;
        private bool _needsReload;
        private bool _isBonusCardActive;
        #endregion
        #region commands

        #endregion
        #region properties
        public bool NeedsReload
        {
            get => _needsReload;
            set
            {
                // Acts only on a change to true; it then resets itself to false, and that nested
                // set does nothing more, so the flag works as a one-shot trigger.
                if (SetProperty(ref _needsReload, value) && NeedsReload)
                {
                    Filters.EnqueueUpdate();
                    Reset();

                    NeedsReload = false;
                }
            }
        }
        /// <summary>
        /// Shared instance from App, also registered as a child in the constructor.
        /// </summary>
        public SimpleFiltersViewModel Filters => App.SimpleFiltersViewModel;
        public FavoritesStatusTrackerViewModel FavoritesTracker { get; }
        public bool IsBonusCardActive
        {
            get => _isBonusCardActive;
            set => SetProperty(ref _isBonusCardActive, value);
        }
        public System.Windows.Input.ICommand FilterChangedCommand { get; }
        public System.Windows.Input.ICommand ShowBonusCardPopupCommand { get; }
        #endregion
        #region ctors
        public EventsViewModel(IAccountService accountService, FavoritesStatusTrackerViewModel favoritesTracker)
        {
            FavoritesTracker = favoritesTracker;
            ChildrenViewModels.Add(FavoritesTracker);

            AccountService = accountService;
            FilterChangedCommand = new Command(OnFiltersChanged);
            ShowBonusCardPopupCommand = new ActionCommand(async () => await PopupNavigation.Instance.PushAsync(new BonusCardPopup()));

            Settings.CanShowRefresingErrorInSnackbar = true;
            Settings.AutoLoading.CanLoadInitially = false;
            Settings.AutoLoading.CanAutoRefresh = false;
            DataStatus.EmptyPlacehodler.Message = StringResources.Events_NoEvents;
            DataStatus.EmptyPlacehodler.Icon = "ic_search_movies.png";

            // A reload asked for by the user is forwarded to the filters.
            this.ReloadRequested += ReloadRequestedByUser;
            ChildrenViewModels.Add(Filters);
        }
        #endregion
        #region methods
        private void ReloadRequestedByUser(object sender, System.EventArgs e)
        {
            Filters.StartReloading();
        }

        private async void OnFiltersChanged()
        {
            await Reload();
        }
        public override async Task<ICollection<Event>> PerformRequest(CollectionRequestSettings request)
        {
            // Waits for the filters to be initialized so the selection read below is current.
            await Filters.WaitWhenInitialized();
            // No selected location sends an empty LocationCinema; no selected month sends null.
            var selectedLocation = Filters.SelectedLocation?.Model ?? new LocationCinema();
            var selectedMonth = Filters.SelectedEventMonth?.Date;

            return await AccountService.GetEvents(selectedLocation, selectedMonth);
        }
        /// <summary>
        /// Each item opens through OpenItemCommand, which ends in OpenItemAsync below.
        /// </summary>
        protected override EventsItemViewModel ConvertItem(Event item) => new EventsItemViewModel(item, AccountService)
        {
            Command = OpenItemCommand
        };
        protected override void OnItemsChanged()
        {
            base.OnItemsChanged();

            // While active, the new statuses are registered for tracking; otherwise they are only
            // updated once without registering.
            if (IsViewModelActive)
            {
                FavoritesTracker.TrackFavoriteStatus(this, Items.Select(i => i.FavoritesStatus).ToArray());
            }
            else
            {
                FavoritesTracker.UpdateItemsStatus(Items.Select(i => i.FavoritesStatus).ToArray());
            }
        }

        protected override void OnNavigatedToView()
        {
            base.OnNavigatedToView();

            FavoritesTracker.TrackFavoriteStatus(this, Items.Select(i => i.FavoritesStatus).ToArray());
        }

        protected override void OnNavigatedFromView()
        {
            base.OnNavigatedFromView();

            FavoritesTracker.CancelTrackingFavoriteStatus(this);
        }

        /// <summary>
        /// Passes the Event itself, so EventDetailsViewModel.Init takes its Event branch and seeds
        /// the data.
        /// </summary>
        protected override async Task OpenItemAsync(EventsItemViewModel item) => await CoreMethods.PushPageModel<EventDetailsViewModel>(item.Model, false, true);
        protected override async void ViewIsAppearing(object sender, System.EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // The subscription is removed in ViewIsDisappearing, so each appearance adds exactly
            // one handler.
            IsBonusCardActive = await AccountService.GetIsBonusCardActive();
            AccountService.IsBonusCardActiveChanged += OnIsBonusCardActiveChanged;
        }
        protected override void ViewIsDisappearing(object sender, System.EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            AccountService.IsBonusCardActiveChanged -= OnIsBonusCardActiveChanged;
        }
        private void OnIsBonusCardActiveChanged(object sender, EventArg<bool> e)
        {
            // Keeps the flag in sync with the account service while the page is visible.
            IsBonusCardActive = e.Data;
        }
        #endregion
    }
}
