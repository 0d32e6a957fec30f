/*
 * Lets the user pick favorite cinemas from the fetched list, which excludes drive-in cinemas. It
 * works in two modes chosen by the init parameters. In logged-in mode the full list is saved
 * through the cinemas service. Otherwise the ticked cinemas are handed back to the previous page.
 * Each time the items are loaded, the sorted ids of the favorites are taken as a baseline, and
 * every toggle compares the current ids against it to enable or disable the save command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BaseTools.Core.Utility;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels
{
    public class FavoriteCinemasViewModel : CollectionViewModel<FavoriteCinema, FavoriteCinemasItemViewModel>
    {
        private readonly ICinemasService CinemasService;
        private readonly ISnackbarService SnackbarService;
        private readonly IAccountService AccountService;
        /// <summary>
        /// Backing field of CanSaveChanges; the save command's can-execute predicate reads it
        /// through that property.
        /// </summary>
        private bool _canSave;
        /// <summary>
        /// Sorted ids of the favorites as they were when the items were last loaded; starts empty
        /// on every items change.
        /// </summary>
        private IEnumerable<string> _oldFavoritesIds;
        private FavoriteCinemaChooserParameters _pageMode;

        public FavoriteCinemasViewModel(ICinemasService cinemasService, ISnackbarService snackbarService, IAccountService accountService)
        {
            CinemasService = cinemasService;
            SnackbarService = snackbarService;
            AccountService = accountService;
            PageName = StringResources.Picker_ChooseCinemas;

            Settings.CanShowRefresingErrorInSnackbar = true;
            Settings.AutoLoading.CanAutoRefresh = false;

            Settings.UseCache = true;

            SaveCommand = new ActionCommand(Save, () => CanSaveChanges);
        }

        public event EventHandler<bool> CanSaveChanged;

        /// <summary>
        /// Gets the save command.
        /// </summary>
        public ActionCommand SaveCommand { get; }

        /// <summary>
        /// Gets whether savings are possible.
        /// </summary>
        public bool CanSaveChanges
        {
            get => _canSave;
            private set
            {
                // SetProperty reports whether the value actually changed, so the command and the
                // CanSaveChanged event fire only on a real transition, carrying the new value.
                if (SetProperty(ref _canSave, value))
                {
                    SaveCommand.NotifyCanExecuteChanged();
                    CanSaveChanged?.Invoke(this, value);
                }
            }
        }

        public override void Init(object initData)
        {
            // A null initData falls back to default parameters; an initData of another type makes
            // this cast throw InvalidCastException.
            _pageMode = (FavoriteCinemaChooserParameters) initData ?? new FavoriteCinemaChooserParameters();
            if (_pageMode.IsLoggedInMode)
                PageName = StringResources.Settings_FavoriteCinemas_Title;
            base.Init(initData);
        }

        public override async Task<ICollection<FavoriteCinema>> PerformRequest(CollectionRequestSettings request)
        {
            var items = await CinemasService.FetchCinemas(CacheFetchingMode.RealData);
            // Drive-in cinemas are dropped, and each remaining cinema is passed through
            // CloningUtility.FullClone before any IsFavorite flag is set on it.
            items = items.Where(cin => !cin.IsDriveInCinema).Select(BaseTools.Core.Utility.CloningUtility.FullClone).ToList();

            // Outside logged-in mode, the favorite flags come from the caller's SelectedIds and
            // not from the fetched data. Favorites are sorted first, then by name. Example:
            // SelectedIds {"3"} with A(1), B(3), C(2) gives B, A, C.
            if (!_pageMode.IsLoggedInMode)
            {
                foreach (var cinema in items)
                {
                    cinema.IsFavorite = _pageMode.SelectedIds.Any(id => cinema.Id == id);
                }
                items = items.OrderByDescending(i => i.IsFavorite).ThenBy(i => i.Name).ToList();
            }
            return items;
        }

        protected override FavoriteCinemasItemViewModel ConvertItem(FavoriteCinema item)
        {
            item = BaseTools.Core.Utility.CloningUtility.FullClone(item);
            return new FavoriteCinemasItemViewModel(item);
        }

        protected override void OnItemsChanged()
        {
            base.OnItemsChanged();
            _oldFavoritesIds = new string[0];
            if (DataStatus.IsDataLoaded)
            {
                // The baseline is taken from the same items it is compared with, so UpdateCanSave
                // leaves the save command disabled right after loading.
                _oldFavoritesIds = CreateFavoriteIdsList(Items);
                UpdateCanSave();
            }
        }

        private void UpdateCanSave()
        {
            if (!DataStatus.IsDataLoaded)
            {
                CanSaveChanges = false;
                return;
            }

            // The ids are sorted, so the comparison ignores list order. Example: baseline
            // ["1","4"]; unticking 4 gives ["1"], which differs, so saving is enabled; ticking 4
            // again gives ["1","4"], which is equal, so saving is disabled.
            var currIds = CreateFavoriteIdsList(Items);
            if (currIds.Length == 0 && _pageMode.IsLoggedInMode)
            {
                CanSaveChanges = false;
                return;
            }
            
            var changed = !_oldFavoritesIds.SequenceEqual(currIds);
            CanSaveChanges = changed;
        }

        private string[] CreateFavoriteIdsList(IEnumerable<FavoriteCinemasItemViewModel> fullList)
        {
            return fullList.Where(i => i.IsFavorite)
                .Select(i => i.Model.Id)
                .OrderBy(i => i)
                .ToArray();
        }

        protected override Task OpenItemAsync(FavoriteCinemasItemViewModel item)
        {
            // Unticking the only remaining favorite is refused with a red snackbar, in both modes,
            // so the selection never drops to zero through this path.
            if (item.IsFavorite)
            {
                var favoritesCount = Items.Count(it => it.IsFavorite);
                if (favoritesCount == 1)
                {
                    SnackbarService.ShowSnackbar(StringResources.Settings_Favorite_LastCinemaMessage, App.MainRedColor);
                    return Task.FromResult(false); // Can not unselect
                }
            }

            item.IsFavorite = !item.IsFavorite;
            UpdateCanSave();

            return Task.FromResult(false);
        }

        /// <summary>
        /// The mode decides the outcome: outside logged-in mode the selection is returned to the
        /// caller, and in logged-in mode it is persisted.
        /// </summary>
        private async Task Save()
        {
            if (!_pageMode.IsLoggedInMode)
                await ReturnChosenCollectionBack();
            else
                await UpdateCollection();
        }

        private async Task UpdateCollection()
        {
            // One analytics event is logged per cinema with its current status, whether or not
            // that status changed.
            foreach (var favoriteViewModel in Items)
            {
                AnalyticsService.FirebaseAnalytics.LogCinemaFavoriteStatusChangedEvent(favoriteViewModel.Name, favoriteViewModel.IsFavorite);
            }
            // Every cinema model is sent, not just the favorites, so the service receives both
            // ticked and unticked states.
            var items = Items.Select(i => i.Model).ToList();
            DialogsService.ShowLoading();
            var success = false;
            try
            {
                await CinemasService.SaveFavoriteCinemas(items);
                success = true;
                AccountService.ForceFiltersReload();
            }
            catch (Exception e)
            {
                HandleApiException(e);
            }
            // The loading indicator is hidden on both success and failure. Navigation back happens
            // only on success and only if this view model is still active; after an error the page
            // stays open.
            DialogsService.HideLoading();
            if (success && IsViewModelActive)
            {
                GoBack(isModal: false);
            }
        }

        private async Task ReturnChosenCollectionBack()
        {
            // Only the ticked models are passed as the pop result to the previous page model.
            var items = Items.Where(i => i.IsFavorite)
                .Select(i => i.Model)
                .ToList();
            await CoreMethods.PopPageModel(items);
        }
    }
}
