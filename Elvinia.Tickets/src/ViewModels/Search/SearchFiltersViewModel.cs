using BaseTools.Core.Utility;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels.Search
{
    /// <summary>
    /// Search filters logic:
    /// There're 3 parameter objects that manage and store the data:
    /// 1) ChosenParameters - Filters that're used for searching. It's a main parameters of the VM.
    /// they can be changed by MVVM-bind from search filters popup or simply changing the search query text
    /// 2) EditedParameters - Changed parameters. Only used if user changes filters and then pressing Back button on the phone
    /// 3) Filter sections contain another set of parameters to store the selected filters. If selection is changed
    /// it changes the EditedParameters (and gives the chance to apply it to the ChosenParamaters)
    /// </summary>
    public class SearchFiltersViewModel : ViewModelBase
    {
        public SearchFiltersViewModel(IAccountService accountService, IElviniaApiService apiService)
        {
            Locations = new LocationsFilterViewModel(accountService);
            Locations.SelectionChanged += OnSelectionChanged;
            ChildrenViewModels.Add(Locations);

            Dates = new DateFilterViewModel(accountService, Locations); // Should listen to movieId changes
            Dates.SelectionChanged += OnSelectionChanged;
            ChildrenViewModels.Add(Dates);

            ExtendedFilters = new ExtendedSearchFiltersViewModel(apiService);
            ExtendedFilters.SelectionChanged += OnSelectionChanged;
            ChildrenViewModels.Add(ExtendedFilters);

            CancelCommand = new ActionCommand(Cancel);
            ClearAllCommand = new ActionCommand(ClearAll);
            ApplyEditedFiltersCommand = new ActionCommand(ApplyEditedFilters, CanApplyEditedFilters);
            DenyEditedFiltersCommand = new ActionCommand(DenyEditedFilters);
            OpenFiltersCommand = new ActionCommand(OpenFilters);

            // Both start as the same instance, so edits to the draft also touch the chosen set
            // until a section change builds a new object.
            ChosenParameters = new SearchMovieParameters(); // includes current date
            EditedParameters = ChosenParameters;
        }

        public virtual ActionCommand OpenFiltersCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand ClearAllCommand { get; private set; }
        public ActionCommand ApplyEditedFiltersCommand { get; private set; }
        public ICommand DenyEditedFiltersCommand { get; private set; }

        private string _searchTerm = string.Empty;
        public string SearchTerm
        {
            get => _searchTerm;
            set
            {
                value = value ?? string.Empty;
                if (SetProperty(ref _searchTerm, value))
                {
                    // Clones so the chosen set is replaced by a new object rather than mutated in
                    // place. The draft also gets the term, so applying it later keeps the current
                    // query.
                    var newParameters = ChosenParameters.Clone();
                    newParameters.SearchTerm = value;
                    EditedParameters.SearchTerm = value;

                    UpdateChosenParamaters(newParameters);
                }
            }
        }

        public bool AreFiltersDefault
        {
            get
            {
                // Any failure while reading the sections is treated as "not default", so saved
                // preferences are not loaded over it.
                try
                {
                    return Locations.IsDefault
                     && Dates.IsDefault
                     && ExtendedFilters.Technologies.IsDefault
                     && ExtendedFilters.Versions.IsDefault;
                }
                catch { }
                return false;
            }
        }

        private SearchMovieParameters _chosenParameters = new SearchMovieParameters() { Location = new LocationCinema() { Type = LocationCinemaType.Cinema } };
        public SearchMovieParameters ChosenParameters
        {
            get => _chosenParameters;
            private set
            {
                if (_chosenParameters != value)
                {
                    _chosenParameters = value;
                    OnPropertyChanged();
                }
            }
        }

        private SearchMovieParameters _editedParameters = new SearchMovieParameters() { Location = new LocationCinema() { Type = LocationCinemaType.Cinema } };
        public SearchMovieParameters EditedParameters
        {
            get => _editedParameters;
            private set
            {
                if (_editedParameters != value)
                {
                    _editedParameters = value;
                    OnPropertyChanged();
                    // The Apply button's enabled state depends on the draft, so it must be
                    // re-evaluated on every draft swap.
                    ApplyEditedFiltersCommand.NotifyCanExecuteChanged();
                    OnPropertyChanged(nameof(AreFiltersDefault));
                }
            }
        }

        private string _movieId;

        /// <summary>
        /// Setting the movieId to load appropriate list of cities\cinemas
        /// </summary>
        public string MovieId
        {
            get => _movieId;
            set
            {
                _movieId = value;
                Dates.MovieId = value;
            }
        }

        public void ApplyParameters(SearchMovieParameters parameters)
        {
            // Raises FiltersChanged only when location, date, technologies or versions differ. The
            // search term is not compared.
            if (!AreFiltersEqual(ChosenParameters, parameters))
            {
                UpdateChosenParamaters(parameters);
            }

            ChosenParameters = parameters;
            EditedParameters = parameters;

            // Pushes the values back into each filter section so the UI shows them. This may raise
            // SelectionChanged and rebuild the draft.
            Locations.ForceSetLocation(parameters.Location);
            Dates.ForceSetDate(parameters.Date);
            ExtendedFilters.Technologies.ForceSet(parameters.Technologies);
            ExtendedFilters.Versions.ForceSet(parameters.Versions);
        }

        public LocationsFilterViewModel Locations { get; private set; }
        public DateFilterViewModel Dates { get; private set; }
        public ExtendedSearchFiltersViewModel ExtendedFilters { get; private set; }
        public event EventHandler FiltersChanged;

        public bool CanSendRequests => !string.IsNullOrEmpty(SearchTerm);

        private void Cancel()
        {
            SearchTerm = string.Empty;
        }

        private void ClearAll()
        {
            Locations.Clear();
            Dates.Clear();
            ExtendedFilters.Technologies.Clear();
            ExtendedFilters.Versions.Clear();
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            OnFiltersDraftChanged();
        }

        /// <summary>
        /// Fires when user is changing any filter via UI
        /// </summary>
        private void OnFiltersDraftChanged()
        {
            var updatedParameters = new SearchMovieParameters()
            {
                SearchTerm = SearchTerm,
                Location = Locations.SelectedLocation,
                Date = Dates.SelectedDate,
                Technologies = new List<ExtendedFilterItem>(ExtendedFilters.Technologies.ChosenFilters),
                Versions = new List<ExtendedFilterItem>(ExtendedFilters.Versions.ChosenFilters),
            };

            EditedParameters = updatedParameters;
        }

        /// <summary>
        /// Fires when user has completely chosen the filters and clicked on the "Apply" button
        /// </summary>
        private void ApplyEditedFilters()
        {
            // The term may have changed since the draft was built, so it is copied in before the
            // draft becomes the chosen set.
            EditedParameters.SearchTerm = SearchTerm;
            UpdateChosenParamaters(EditedParameters);
        }

        private bool AreFiltersEqual(SearchMovieParameters first, SearchMovieParameters second)
        {
            // Filter lists are compared as sets through the item comparer, so order does not
            // matter. The search term is ignored.
            return first.Location?.Id == second.Location?.Id
                && first.Location?.Type == second.Location?.Type
                && first.Date == second.Date
                && first.Technologies.IsEquivalentTo(second.Technologies, ExtendedFilterItem.EqualityComparer)
                && first.Versions.IsEquivalentTo(second.Versions, ExtendedFilterItem.EqualityComparer);
        }

        /// <summary>
        /// Disabling apply button if no changes are made
        /// </summary>
        private bool CanApplyEditedFilters()
        {
            return !AreFiltersEqual(EditedParameters, ChosenParameters);
        }

        /// <summary>
        /// Called when user clicks back or no filters are applied.
        /// Restoring the data to the previous state
        /// </summary>
        public void DenyEditedFilters()
        {
            // Resets the draft to the chosen set, then forces every section back to it, discarding
            // unapplied selections.
            EditedParameters = ChosenParameters;
            ApplyParameters(ChosenParameters);
        }

        private void UpdateChosenParamaters(SearchMovieParameters newParameters)
        {
            // Listeners reset the results, save preferences and reload, so every path that changes
            // the chosen set goes through here.
            ChosenParameters = newParameters;
            FiltersChanged?.Invoke(this, EventArgs.Empty);
        }

        private async Task OpenFilters()
        {
            // Locations are reloaded before the page opens so the page shows a current list.
            await Locations.ReloadLocationsAsync(null);
            await CoreMethods.PushPageModel<SearchFiltersPageViewModel>(this, isModal: false, animate: true);
        }
    }
}
