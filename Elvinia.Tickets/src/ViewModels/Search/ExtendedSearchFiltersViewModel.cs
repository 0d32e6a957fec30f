/*
 * Loads the technology and version filter options from the API and gives each list to its own
 * multiselect filter. Selection changes in either filter are forwarded as one SelectionChanged
 * event of this view model, so listeners subscribe only once. EditFilterCommand opens an editing
 * page for whichever filter is passed as its parameter.
 */
using System;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Helpers;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels.Search
{
	public class ExtendedSearchFiltersViewModel : ItemViewModel<SearchFiltersResponse>
	{
		protected readonly IElviniaApiService ApiService;

		public ExtendedSearchFiltersViewModel(IElviniaApiService apiService)
		{
			ApiService = apiService;
			DataStatus.DefaultValue = new SearchFiltersResponse();
			Settings.AutoLoading.CanAutoRefresh = false;
			Technologies = new MultiselectFilterViewModel { FilterName = StringResources.Search_TechnologyFilter };
			Technologies.SelectionChanged += OnSelectionChanged;
			Versions = new MultiselectFilterViewModel { FilterName = StringResources.Search_VersionFilter };
			Versions.SelectionChanged += OnSelectionChanged;
			EditFilterCommand = new ActionCommand<MultiselectFilterViewModel>(EditFilter);
			// Fills both filters from the current Data before any request has run.
			OnDataChanged();
		}

		public override async Task<SearchFiltersResponse> PerformRequest(RequestSettings request)
		{
			return await ApiService.FetchSearchFilters();
		}

		protected override void OnDataChanged()
		{
			base.OnDataChanged();
			// Replaces the option lists on every data change, including the default empty
			// response.
			Technologies.Filters = Data.Technologies;
			Versions.Filters = Data.Versions;
		}

		public MultiselectFilterViewModel Technologies { get; }
		public MultiselectFilterViewModel Versions { get; }
		public ActionCommand<MultiselectFilterViewModel> EditFilterCommand { get; }

		public event EventHandler SelectionChanged;
		private void OnSelectionChanged(object sender, EventArgs e)
		{
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		private async Task EditFilter(MultiselectFilterViewModel filter)
		{
			// Passes the filter instance itself as init data, so edits on the pushed page change
			// this filter directly and raise its SelectionChanged.
			await CoreMethods.PushPageModel<MultiselectFilterPageViewModel>(filter);
		}
	}

}
