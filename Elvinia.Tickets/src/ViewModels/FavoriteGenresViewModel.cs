/*
 * Lets a signed-in user tick favorite genres and save them through the account service. Each genre
 * row is a checkbox whose state lives directly on the genre model, so toggling a row edits the
 * list that is later saved. As with the cinema picker, the sorted ids ticked at load time serve as
 * a baseline. Every toggle compares against that baseline to enable or disable the save command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BaseTools.Core.Utility;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels
{
    public class FavoriteGenresItemViewModel : CheckBoxListItemViewModel
    {
        public FavoriteGenre Model { get; }
        public override string Text => Model.Name;
        /// <summary>
        /// Reads and writes the model's IsFavorite directly instead of a separate field, and raises
        /// the change notification after every write, even when the value is unchanged.
        /// </summary>
        public override bool IsChecked
        {
            get => Model.IsFavorite;
            set
            {
                Model.IsFavorite = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public FavoriteGenresItemViewModel(FavoriteGenre model) : base(model.Name, model.IsFavorite)
        {
            Model = model;
        }
    }

    public class FavoriteGenresViewModel : CollectionViewModel<FavoriteGenre, FavoriteGenresItemViewModel>
    {
        protected readonly IAccountService AccountService;
        private bool _canSave;
        /// <summary>
        /// Sorted ids of the genres that were checked when the items were last loaded.
        /// </summary>
        private IEnumerable<string> _oldFavoritesIds;

        public FavoriteGenresViewModel(IAccountService accountService)
        {
            AccountService = accountService;
            Settings.CanShowRefresingErrorInSnackbar = true;
            Settings.AutoLoading.CanAutoRefresh = false;
            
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
                // Raises the command refresh and the event only when the value really changed.
                if (SetProperty(ref _canSave, value))
                {
                    SaveCommand.NotifyCanExecuteChanged();
                    CanSaveChanged?.Invoke(this, value);
                }
            }
        }

        public override async Task<ICollection<FavoriteGenre>> PerformRequest(CollectionRequestSettings request)
        {
            return await AccountService.GetFavoriteGenres();
        }

        protected override FavoriteGenresItemViewModel ConvertItem(FavoriteGenre item)
        {
            return new FavoriteGenresItemViewModel(item);
        }

        protected override void OnItemsChanged()
        {
            base.OnItemsChanged();
            _oldFavoritesIds = new string[0];
            if (DataStatus.IsDataLoaded)
            {
                // Taken from the freshly loaded items, so saving starts out disabled until
                // something is toggled.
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

            // Unlike the cinema picker, an empty selection is allowed; clearing every genre counts
            // as a change and can be saved.
            var currIds = CreateFavoriteIdsList(Items);
            
            var changed = !_oldFavoritesIds.SequenceEqual(currIds);
            CanSaveChanges = changed;
        }

        private string[] CreateFavoriteIdsList(IEnumerable<FavoriteGenresItemViewModel> fullList)
        {
            return fullList.Where(i => i.IsChecked)
                            .Select(i => i.Model.Id)
                            .OrderBy(i => i)
                            .ToArray();
        }

        /// <summary>
        /// Flips the checkbox and recomputes the save state; there is no minimum selection rule
        /// here.
        /// </summary>
        protected override Task OpenItemAsync(FavoriteGenresItemViewModel item)
        {
            item.IsChecked = !item.IsChecked;
            UpdateCanSave();

            return Task.FromResult(false);
        }

        private async Task Save()
        {
            // All genre models are sent with their current flags, including the unchecked ones.
            var items = Items.Select(i => i.Model).ToList();
            DialogsService.ShowLoading();
            var success = false;
            try
            {
                await AccountService.SaveFavoriteGenres(items);
                success = true;
            }
            catch (Exception e)
            {
                // An API error is shown only while this view model is still active; otherwise it
                // is swallowed and the page does not navigate.
                if (IsViewModelActive)
                    HandleApiException(e);

            }
            DialogsService.HideLoading();
            if (success && IsViewModelActive)
            {
                GoBack(isModal: false);
            }
        }
    }
}
