/*
 * Lists the localities from the cinemas service and lets the user pick exactly one, then chains
 * into the city picker. A tap in OpenItemAsync clears every row, marks the tapped one and
 * recomputes CanSaveChanges, which gates SaveCommand. Save pushes the city picker with the
 * selected locality's code. When the city comes back through ReverseInit, it is tagged with the
 * name of the still-selected locality and popped to the caller, so the selection must stay
 * untouched between Save and the return.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvinia.Tickets.ViewModels
{
    /// <summary>
    /// Single-choice locality picker. Saving opens the cities of the chosen locality, and the city
    /// chosen there is passed back to the caller with the locality's name.
    /// </summary>
    public class LocalitySelectionViewModel : Common.CollectionViewModel<LocalityItem, LocalityItemViewModel>
    {
        private readonly ICinemasService CinemasService;

        private bool _canSave;

        public event EventHandler<bool> CanSaveChanged;

        public Common.ActionCommand SaveCommand { get; }
        public bool CanSaveChanges
        {
            get { return _canSave; }
            private set
            {
                // SetProperty reports a change only when the value really flips, so the command
                // re-check and CanSaveChanged fire once per transition, not on every
                // recomputation.
                if (SetProperty(ref _canSave, value))
                {
                    SaveCommand.NotifyCanExecuteChanged();
                    CanSaveChanged?.Invoke(this, value);
                }
            }
        }

        public LocalitySelectionViewModel(
            ICinemasService cinemasService,
            ISnackbarService snackbarService) : base(snackbarService)
        {
            CinemasService = cinemasService;
            // The list is served from the cache and is not refreshed on its own; load errors go to
            // the snackbar.
            Settings.CanShowRefresingErrorInSnackbar = true;
            Settings.AutoLoading.CanAutoRefresh = false;
            Settings.UseCache = true;

            SaveCommand = new Common.ActionCommand(Save, () => CanSaveChanges);
        }

        public override void Init(object initData)
        {
            PageName = StringResources.Picker_ChooseLocality;

            base.Init(initData);
        }

        /// <summary>
        /// The chosen city comes back from the city picker and goes on to the page that opened
        /// this one.
        /// </summary>
        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            if (returnedData is CityItemViewModel city)
            {
                // The first selected row supplies the name; with no selection the city gets a null
                // LocalityName.
                city.LocalityName = Items.FirstOrDefault(i => i.IsSelected)?.Nume;
                CoreMethods.PopPageModel(city);
            }
        }

        public async override Task<ICollection<LocalityItem>> PerformRequest(CollectionRequestSettings request)
        {
            // A null response or a null list becomes an empty list, so the base collection never
            // receives null.
            return (await CinemasService.FetchLocality())?.List ?? new List<LocalityItem>();
        }

        protected override void OnItemsChanged()
        {
            base.OnItemsChanged();

            // Items can change before loading finishes; the guard skips the recomputation until
            // then.
            if (DataStatus.IsDataLoaded)
            {
                UpdateCanSave();
            }
        }

        private void UpdateCanSave()
        {
            // For example, with data loaded and one of five rows selected, this gives true; with
            // no row selected, or before the load, it gives false.
            CanSaveChanges = DataStatus.IsDataLoaded && Items.Any(i => i.IsSelected);
        }

        /// <summary>
        /// Clearing every row first keeps the picker single-choice; it returns a completed task
        /// because a tap opens nothing.
        /// </summary>
        protected override Task OpenItemAsync(LocalityItemViewModel item)
        {
            foreach (var localityItem in Items)
                localityItem.IsSelected = false;

            item.IsSelected = true;

            UpdateCanSave();

            return Task.FromResult(false);
        }

        private async Task Save()
        {
            // SaveCommand is already disabled without a selection, but the null check also covers
            // a direct call.
            var locality = Items.FirstOrDefault(i => i.IsSelected);
            if (locality != null)
            {
                // CitySelectionViewModel takes the locality code as its init data.
                await CoreMethods.PushPageModel<CitySelectionViewModel>(locality.Cod);
            }
        }

        protected override LocalityItemViewModel ConvertItem(LocalityItem item)
        {
            // Each wrapper starts unselected.
            return new LocalityItemViewModel(item);
        }
    }
}
