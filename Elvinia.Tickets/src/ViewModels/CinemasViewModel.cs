/*
 * Drives the cinema list page. Results come from the account service for the date and location
 * chosen in the app-wide simple filters, and each cinema is wrapped in an item view model that
 * shares the favorites tracker. Automatic loading is switched off, so a load starts from a filter
 * change, from a user refresh that restarts the filters, or from NeedsReload. The page also shows
 * whether a bonus card is active: it reads the value on appearing and follows change events until
 * it disappears.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Elvinia.Tickets.ViewModels
{
    public class CinemasViewModel : Common.CollectionViewModel<CinemaMovies, CinemasItemViewModel>, Common.INeedsReloadViewModel
    {
        #region Services

        protected readonly IAccountService AccountService;
        protected readonly ICinemasService CinemasService;
        private readonly CinemaFavoriteStatusTracker FavoritesTracker;

        #endregion

        #region Fields

        private bool _needsReload;

        #endregion

        #region Properties

        public bool NeedsReload
        {
            get { return _needsReload; }
            set
            {
                // This acts as a trigger: setting it true enqueues a filter update, resets the
                // list and sets it back to false, so the next true fires again. The inner set to
                // false does not recurse, because the condition also requires NeedsReload to be
                // true.
                if (SetProperty(ref _needsReload, value) && NeedsReload)
                {
                    Filters.EnqueueUpdate();
                    Reset();
                    NeedsReload = false;
                }
            }
        }

        private bool _isBonusCardActive;
        public bool IsBonusCardActive
        {
            get { return _isBonusCardActive; }
            set { SetProperty(ref _isBonusCardActive, value); }
        }

        public SimpleFiltersViewModel Filters => App.SimpleFiltersViewModel;
        public ICommand FilterChangedCommand { get; }
        public ICommand OpenMovieCommand { get; }

        public ICommand ShowBonusCardPopupCommand { get; }

        #endregion


        public CinemasViewModel(
            IAccountService accountService,
            ICinemasService cinemasService,
            CinemaFavoriteStatusTracker favoritesTracker)
        {
            AccountService = accountService;
            CinemasService = cinemasService;
            FavoritesTracker = favoritesTracker;
            
            FilterChangedCommand = new Command(OnFiltersChanged);
            OpenMovieCommand = new Common.ActionCommand<MovieDetailsParameters>(
                (i) => CoreMethods.PushPageModel<MovieDetailsViewModel>(i));

            ShowBonusCardPopupCommand = new Common.ActionCommand(
                async () => 
                {
                    await PopupNavigation.Instance.PushAsync(new Views.Controls.BonusCardPopup(), true);
                });

            // Initial and automatic loading are off, so loading starts only once OnFiltersChanged
            // reports a filter change.
            Settings.CanShowRefresingErrorInSnackbar = true;
            Settings.AutoLoading.CanLoadInitially = false;
            Settings.AutoLoading.CanAutoRefresh = false;
            DataStatus.EmptyPlacehodler.Message = StringResources.Movies_NoMovies;
            DataStatus.EmptyPlacehodler.Icon = "ic_search_movies.png";
            // A user refresh restarts the filters instead of reloading directly, so the data
            // reloads through the filter-change path.
            ReloadRequested += ReloadRequestedByUser;

            ChildrenViewModels.Add(Filters);
        }

        private void ReloadRequestedByUser(object sender, EventArgs e)
        {
            Filters.StartReloading();
        }

        private async void OnFiltersChanged()
        {
            await Reload();
        }

        #region Methods

        public override async Task<ICollection<CinemaMovies>> PerformRequest(CollectionRequestSettings request)
        {
            // Waits for the filters to initialize so that the selected date and location are read
            // afterwards.
            await Filters.WaitWhenInitialized();

            // Only the date part of the selection is sent, and with no selection the argument is
            // null.
            var date = Filters.Dates.SelectedDate?.Date;
            var location = Filters.SelectedLocation?.Model;
            return await AccountService.GetCinemasWithMovies(location, date);
        }

        protected override CinemasItemViewModel ConvertItem(CinemaMovies item)
        {
            return new CinemasItemViewModel(item, FavoritesTracker, AccountService) { OpenMovieCommand = OpenMovieCommand };
        }

        protected async override Task OpenItemAsync(CinemasItemViewModel item)
        {
            await CoreMethods.PushPageModel<CinemaDetails.CinemaDetailsViewModel>(item.Model.Cinema);
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // The handler is attached after the await and removed again in ViewIsDisappearing.
            IsBonusCardActive = await AccountService.GetIsBonusCardActive();
            AccountService.IsBonusCardActiveChanged += OnIsBonusCardActiveChanged;
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            AccountService.IsBonusCardActiveChanged -= OnIsBonusCardActiveChanged;
        }

        private void OnIsBonusCardActiveChanged(object sender, EventArg<bool> e)
        {
            IsBonusCardActive = e.Data;
        }

        #endregion
    }
}
