/*
 * Builds the location picker of the search screen. When the user is logged in, the list starts
 * with "all cinemas" and the favourite cinemas. Then comes "all locations" followed by the
 * locations from the account service. The two "all" items are fixed instances reused on every
 * rebuild. A reload keeps the earlier choice by matching type and id and falls back to all
 * locations, and SelectionChanged, which the date filter uses to reload its dates, fires only when
 * that type or id changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using System.Collections.ObjectModel;

namespace Elvinia.Tickets.ViewModels.Search
{
	public class LocationsFilterViewModel : ItemViewModel<IEnumerable<LocationCinema>>
	{
		protected readonly IAccountService AccountService;

		/// <summary>
		/// These two instances carry the IsSubitemSelected flags that mark which group the current
		/// choice belongs to.
		/// </summary>
		protected readonly AllLocationsPickerItemViewModel AllLocationsPicker = new AllLocationsPickerItemViewModel();
		protected readonly AllCinemasPickerItemViewModel AllCinemasPicker = new AllCinemasPickerItemViewModel();

		private string _filterValue;
		private IList<IPickerItemViewModel> _items;
		private LocationPickerItemViewModel _selectedItem;

		public LocationsFilterViewModel(IAccountService accountService)
		{
			DataStatus.DefaultValue = new List<LocationCinema>();
			AccountService = accountService;
			FilterName = StringResources.Search_LocationFilter;
			SelectedItem = AllLocationsPicker;
			Settings.AutoLoading.CanAutoRefresh = false;
			OnDataChanged();
		}

		public string FilterName { get; }
		public string FilterValue
		{
			get => _filterValue;
			private set => SetProperty(ref _filterValue, value);
		}

		public override Task<IEnumerable<LocationCinema>> PerformRequest(RequestSettings request)
		{
			return ReloadLocationsAsync(request);
		}

		/// <summary>
		/// Called with no request, a failure returns the partial list gathered so far, and a
		/// success applies the result itself through ApplyResults.
		/// </summary>
		public async Task<IEnumerable<LocationCinema>> ReloadLocationsAsync(RequestSettings request = null)
		{
			var oldSelectedLocation = SelectedLocation;
			var result = new List<LocationCinema>();
			try
			{
				if (AccountService.IsLoggedIn)
				{
					result.Add(AllCinemasPicker.Model);
					var cinemas = await AccountService.FetchFavoriteCinemas();
					// Turns only cinemas flagged as favourite into entries of type Cinema, keeping
					// just their id and name.
					result.AddRange(cinemas.Where(j => j.IsFavorite).Select(i => new LocationCinema { Id = i.Id, Name = i.Name, Type = LocationCinemaType.Cinema }));
				}
				result.Add(AllLocationsPicker.Model);
				var locations = await AccountService.GetLocations();
				result.AddRange(locations);
			}
			catch
			{
				// A load through PerformRequest reports the error instead of a partial list.
				if (request != null)
				{
					throw;
				}
				return result;
			}

			// Matches on both type and id, so a cinema and a location with the same id stay
			// distinct.
			var locationToSelect = (oldSelectedLocation != null ? result.FirstOrDefault(i => i.Type == oldSelectedLocation.Type && i.Id == oldSelectedLocation.Id) : null) ?? AllLocationsPickerItemViewModel.GetDefault();
			SelectedItem = new LocationPickerItemViewModel(locationToSelect);

			Exception exception = null;
			if (request == null)
			{
				ApplyResults(null, new ParallelRequestManager().StartRequest(), result, exception);	// because pickers were reloaded           
			}
			return result;
		}

		protected override void OnDataChanged()
		{
			base.OnDataChanged();
			if (DataStatus.IsDataLoaded)
			{
				LocationPickerItemViewModel newSelectedItem = null;
				// Holds the current selection's model, which the projection below uses to find the
				// matching entry in the new list.
				var oldSelectedItem = SelectedItem?.Model;
				AllLocationsPicker.IsSubitemSelected = false;
				AllCinemasPicker.IsSubitemSelected = false;

				// The ObservableCollection constructor enumerates the projection at once. Its side
				// effects on newSelectedItem and the flags are therefore complete before Items and
				// SelectedItem are assigned.
				var items = new ObservableCollection<IPickerItemViewModel>(
					Data.Select(i =>
					{
						LocationPickerItemViewModel viewModel = null;

						switch (i.Type)
						{
							case LocationCinemaType.AllCinemas:
								viewModel = AllCinemasPicker;
								break;
							case LocationCinemaType.AllLocations:
								viewModel = AllLocationsPicker;
								break;
							case LocationCinemaType.Location:
							case LocationCinemaType.Cinema:
								viewModel = new LocationPickerItemViewModel(i);
								break;
						}

						// If nothing matches, newSelectedItem stays null and SelectedItem falls
						// back to DefaultItem.
						if (i.Type == oldSelectedItem?.Type && i.Id == oldSelectedItem?.Id)
						{
							newSelectedItem = viewModel;

							if (i.Type == LocationCinemaType.Location)
							{
								AllLocationsPicker.IsSubitemSelected = true;
							}
							else if (i.Type == LocationCinemaType.Cinema)
							{
								AllCinemasPicker.IsSubitemSelected = true;
							}
						}
						return viewModel;
					}));
				Items = items;
				SelectedItem = newSelectedItem ?? DefaultItem;
			}
			else
			{
				// Without loaded data, the list holds only the current selection.
				Items = new ObservableCollection<IPickerItemViewModel>() { SelectedItem };
			}
			FilterValue = SelectedItem?.Text;
		}

		public LocationPickerItemViewModel DefaultItem => AllLocationsPicker;

		public IList<IPickerItemViewModel> Items
		{
			get => _items;
			private set => SetProperty(ref _items, value);
		}

		public LocationPickerItemViewModel SelectedItem
		{
			get => _selectedItem;
			set
			{
				if (SetProperty(ref _selectedItem, value))
				{
					if (_selectedItem != null)
					{
						_selectedItem.IsSelected = true;
					}
					OnSelectedItemChanged();
				}
			}
		}

		public bool IsDefault => LocationCinema.IsDefault(SelectedItem.Model);
		private LocationCinema _previousLocation = null;

		private void OnSelectedItemChanged()
		{
			// Compares id and type rather than items, because rebuilds create new item objects for
			// the same location. Two null locations also count as equal.
			if (_previousLocation?.Id == SelectedLocation?.Id && _previousLocation?.Type == SelectedLocation?.Type)
			{
				return;
			}

			_previousLocation = SelectedLocation;
			FilterValue = SelectedItem?.Text;
			SelectionChanged?.Invoke(this, EventArgs.Empty);

			// Flags the head of the chosen entry's group and clears the other group's flags.
			if (LocationCinema.IsForCinemas(SelectedItem?.Model))
			{
				AllCinemasPicker.IsSubitemSelected = true;
				AllLocationsPicker.IsSubitemSelected = false;
				AllLocationsPicker.IsSelected = false;
			}
			else if (LocationCinema.IsForLocations(SelectedItem?.Model))
			{
				AllLocationsPicker.IsSubitemSelected = true;
				AllCinemasPicker.IsSubitemSelected = false;
				AllCinemasPicker.IsSelected = false;
			}
		}

		public LocationCinema SelectedLocation => SelectedItem?.Model;

		/// <summary>
		/// The setter may already raise SelectionChanged. If data is loaded, OnDataChanged then
		/// replaces the forced item with the matching list entry, or with DefaultItem when the
		/// location is not in the list.
		/// </summary>
		public void ForceSetLocation(LocationCinema location)
		{
			SelectedItem = location != null ? new LocationPickerItemViewModel(location) : AllLocationsPicker;
			_selectedItem.IsSelected = true;
			OnDataChanged();
			OnSelectedItemChanged();
			OnPropertyChanged(nameof(SelectedItem));
		}

		public void Clear()
		{
			SelectedItem = AllLocationsPicker;
			if (SelectedItem != null)
			{
				SelectedItem.IsSelected = true;
			}
		}

		public event EventHandler SelectionChanged;
	}
}
