/*
 * Lists the cities of one locality for single selection and returns the chosen city to the
 * previous page. Init receives the locality code, and the request loads that locality's city list.
 * Each tap clears the other selections, selects the tapped city and recomputes whether saving is
 * allowed. Saving pops the page with a new view model built from the chosen city.
 */
using BaseTools.Core.Utility;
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
    public class CitySelectionViewModel : Common.CollectionViewModel<CityItem, CityItemViewModel>
    {
        private readonly ICinemasService CinemasService;
        private readonly ISnackbarService SnackbarService;

        public event EventHandler<bool> CanSaveChanged;

        public Common.ActionCommand SaveCommand { get; }
        public bool CanSaveChanges
        {
            get { return _canSave; }
            private set
            {
                // A change re-evaluates SaveCommand and raises CanSaveChanged with the new value,
                // while setting the same value raises neither.
                if (SetProperty(ref _canSave, value))
                {
                    SaveCommand.NotifyCanExecuteChanged();
                    CanSaveChanged?.Invoke(this, value);
                }
            }
        }

        private string _localityCode;

        public string LocalityCode
        {
            get { return _localityCode; }
            set { SetProperty(ref _localityCode, value, nameof(LocalityCode)); }
        }

        public CitySelectionViewModel(
            ICinemasService cinemasService,
            ISnackbarService snackbarService)
        {
            CinemasService = cinemasService;
            SnackbarService = snackbarService;
            Settings.CanShowRefresingErrorInSnackbar = true;
            Settings.AutoLoading.CanAutoRefresh = false;
            Settings.UseCache = true;

            SaveCommand = new Common.ActionCommand(Save, () => CanSaveChanges);
        }

        public override void Init(object initData)
        {
            PageName = StringResources.Picker_ChooseCity;
            // initData must be a string or null; any other type throws InvalidCastException here.
            LocalityCode = (string)initData;

            base.Init(initData);
        }

        public async override Task<ICollection<CityItem>> PerformRequest(CollectionRequestSettings request)
        {
            return (await CinemasService.FetchCity(LocalityCode)).CityItemList;
        }

        protected override void OnItemsChanged()
        {
            base.OnItemsChanged();

            // Items that change before the data has loaded leave CanSaveChanges as it is.
            if (DataStatus.IsDataLoaded)
            {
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

            // Saving needs at least one selected city, and OpenItemAsync keeps the count at
            // exactly one after any tap.
            var selectedCount = Items.Count(i => i.IsSelected);
            if (selectedCount == 0)
            {
                CanSaveChanges = false;
                return;
            }

            CanSaveChanges = true;
        }

        protected override Task OpenItemAsync(CityItemViewModel item)
        {
            foreach (var cityItem in Items)
                cityItem.IsSelected = false;

            // The item was just cleared above, so this always sets it to true, and tapping an
            // already selected city keeps it selected.
            item.IsSelected = !item.IsSelected;

            UpdateCanSave();

            return Task.FromResult(false);
        }

        private bool _canSave;

        private async Task Save()
        {
            await ReturnChosenCollectionBack();
             
        }
        private async Task ReturnChosenCollectionBack()
        {
            try
            {
                // The page is left only when exactly one city is selected. Any exception is
                // written to the console and the page stays open.
                if (Items.Count(i => i.IsSelected) == 1)
                {
                    var result = Items.Where(i => i.IsSelected).Select(i => i.Model).First();
                    Console.WriteLine(result.Nume ?? "");
                    var returnItem = ConvertItem(result);

                    await CoreMethods.PopPageModel(returnItem);
                }         
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message ?? "");
            }
            
        }

        protected override CityItemViewModel ConvertItem(CityItem item)
        {
            // The returned view model wraps the result of FullClone rather than the listed item
            // itself.
            item = item.FullClone();
            return new CityItemViewModel(item);
        }
    }
}
