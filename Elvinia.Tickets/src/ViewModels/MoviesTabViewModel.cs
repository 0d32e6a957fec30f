/*
 * Base for one tab of the movies screen: it loads movies into a collection, converts each one into
 * an item view model, and opens movie details when an item is chosen. Automatic initial loading is
 * off, so a load starts when the tab becomes active while its page is active, on filter changes,
 * or on an explicit reload. Each item change hands the items' favorite statuses to the owner's
 * tracker, which registers this tab only while the page is shown. Subclasses supply the request
 * and may override the filter check to skip reloads when the filters are unchanged.
 */
using System.Linq;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using FreshMvvm;

namespace Elvinia.Tickets.ViewModels
{
    public class MoviesTabViewModel : CollectionViewModel<Movie, MoviesItemViewModel>
    {
        protected readonly IAccountService AccountService;

        public MoviesViewModel Owner { get; }

        public string Title { get; protected set; }

        private bool _isTabActive;

        public bool IsTabActive
        {
            get => _isTabActive;
            set
            {
                // Dependent flags are raised only on a real change, and a load starts only when
                // both page and tab are active, so activating a tab on a hidden page does not load
                // it.
                if (SetProperty(ref _isTabActive, value))
                {
                    OnPropertyChanged(nameof(IsViewModelActive));
                    OnPropertyChanged(nameof(IsSelected));
                    if (IsViewModelActive) OnTabBecomeActive();
                }
            }
        }

        public bool IsSelected => IsTabActive;
        public override bool IsViewModelActive => IsPageActive && IsTabActive;

        public string Text => Title;

        public MoviesTabViewModel(MoviesViewModel owner, IAccountService accountService) 
        {
            Owner = owner;
            AccountService = accountService;
            // With initial loading and auto refresh off, data arrives only through activation,
            // filter changes or ReloadItems.
            Settings.CanShowRefresingErrorInSnackbar = true;
            Settings.AutoLoading.CanLoadInitially = false;
            Settings.AutoLoading.CanAutoRefresh = false;
            DataStatus.EmptyPlacehodler.Message = StringResources.Movies_NoMovies;
            DataStatus.EmptyPlacehodler.Icon = "ic_search_movies.png";
            // Runs after Owner is set, because subclass overrides read the owner's filters; it
            // records the filters current at construction, so a later filter command with the same
            // values skips the reload.
            CheckIsFilterChanged();
        }

        /// <summary>
        /// async void: callers continue before the load finishes.
        /// </summary>
        public async void ReloadItems()
        {
            Reset();
            await LoadDataIfRequired();
        }

        protected override void OnItemsChanged()
        {
            base.OnItemsChanged();
            // While the page is shown, the statuses are registered under this tab; otherwise they
            // are only passed for an update, and the tab is not registered.
            if (IsPageActive)
                Owner.FavoritesTracker.TrackFavoriteStatus(this, Items.Select(i=>i.FavoritesStatus).ToArray());
            else
                Owner.FavoritesTracker.UpdateItemsStatus(Items.Select(i => i.FavoritesStatus).ToArray());
        }

        protected override void OnNavigatedToView()
        {
            base.OnNavigatedToView();
            Owner.FavoritesTracker.TrackFavoriteStatus(this, Items.Select(i => i.FavoritesStatus).ToArray());
        }

        protected override void OnNavigatedFromView()
        {
            base.OnNavigatedFromView();
            // Pairs with the registration in OnNavigatedToView, so the tracker drops this tab when
            // the page is left.
            Owner.FavoritesTracker.CancelTrackingFavoriteStatus(this);
        }

        private async void OnTabBecomeActive()
        {
            await LoadDataIfRequired();
        }

        /// <summary>
        /// The default always reports a change, so a tab without its own check reloads on every
        /// filter command.
        /// </summary>
        protected virtual bool CheckIsFilterChanged() => true;

        public async void OnFiltersChanged()
        {
            if (!CheckIsFilterChanged()) return;
            Reset();
            await LoadDataIfRequired();
        }

        protected override MoviesItemViewModel ConvertItem(Movie item)
        {
            return new MoviesItemViewModel(item, AccountService) { Command = OpenItemCommand };
        }

        protected override async Task OpenItemAsync(MoviesItemViewModel item)
        {
            var parameters = new MovieDetailsParameters
            {
                Movie = item.Model
            };
            // The details page gets the chosen movie and is pushed non-modally.
            await CoreMethods.PushPageModel<MovieDetailsViewModel>(parameters, false);
        }

    }
}
