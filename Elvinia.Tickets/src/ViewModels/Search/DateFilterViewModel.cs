/*
 * Runs the date picker of the search screen. It loads the session dates for the current location,
 * movie and cinema, and shows them as a list headed by an "any date" item. The list grows seven
 * dates at a time through a trailing show-more item. A reload keeps the earlier date selected when
 * that date is still among the loaded dates. A change in the location filter, or a return to the
 * view on a later day, resets the data and asks for a load. Listeners get SelectionChanged only
 * when the selected date itself changes, and FilterValue holds the text shown for the choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Helpers;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.ViewModels.List;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using System.Collections.ObjectModel;

namespace Elvinia.Tickets.ViewModels.Search
{
	public class DateFilterViewModel : ItemViewModel<IList<DateTime>>
	{
		protected readonly IAccountService AccountService;

		private const int ShowMoreDatesPerPage = 7;
		/// <summary>
		/// Holds the day on which the list was last built from loaded data, and stays null until
		/// then. OnNavigatedToView compares it with today to find a stale list.
		/// </summary>
		private DateTime? _todayDate = null;
		private string _filterValue;
		private ObservableCollection<IPickerItemViewModel> _items;
		private PickerItemViewModel _selectedItem;
		/// <summary>
		/// Holds the last date reported through SelectionChanged, where null stands for the default
		/// item.
		/// </summary>
		private DateTime? _previousDate = null;
		public LocationCinema Location { get; set; } = new LocationCinema { Type = LocationCinemaType.AllLocations };

		public DateFilterViewModel(IAccountService accountService, LocationsFilterViewModel locationFilter)
		{
			DataStatus.DefaultValue = new List<DateTime>();
			AccountService = accountService;
			FilterName = StringResources.Search_DateFilter;
			ShowMoreDatesItem = new ButtonPickerItemViewModel(StringResources.Picker_ShowMoreDates) { Command = new ActionCommand(ShowMoreDates) };
			DefaultItem = new PickerItemViewModel(StringResources.Search_AnyDateFilter);
			SelectedItem = DefaultItem;
			locationFilter.SelectionChanged += OnSelectedLocationChanged;
			Settings.AutoLoading.CanAutoRefresh = false;
			// Builds Items and FilterValue once at construction, so the picker has content before
			// any request.
			OnDataChanged();
		}

		public string FilterName { get; }
		public string FilterValue
		{
			get => _filterValue;
			private set => SetProperty(ref _filterValue, value);
		}

		protected override void OnNavigatedToView()
		{
			// Refreshes only when a list was built on an earlier day. On a first visit _todayDate
			// is null and nothing is reset.
			if (_todayDate.HasValue && _todayDate != DateTime.Today)
			{
				Reset();
				LoadDataIfRequired();
			}
			base.OnNavigatedToView();
		}

		private async void OnSelectedLocationChanged(object sender, EventArgs e)
		{
			// The location is read from the sender, so this handler must only be attached to a
			// LocationsFilterViewModel.
			var filter = (LocationsFilterViewModel)sender;
			Location = filter.SelectedLocation;
			Reset();
			if (IsViewModelActive)
			{
				await LoadDataIfRequired();
			}
		}

		public string MovieId { get; set; }
		public string CinemaId { get; set; }

		public ObservableCollection<IPickerItemViewModel> Items
		{
			get => _items;
			set => SetProperty(ref _items, value);
		}
		public PickerItemViewModel DefaultItem { get; }
		public bool IsDefault => ReferenceEquals(DefaultItem, SelectedItem);
		public PickerItemViewModel SelectedItem
		{
			get => _selectedItem;
			set
			{
				if (SetProperty(ref _selectedItem, value))
				{
					OnSelectedItemChanged();
				}
			}
		}

		private void OnSelectedItemChanged()
		{
			// Compares dates rather than items. A new item for the same date, as a reload creates,
			// raises no event.
			if (_previousDate == SelectedDate)
			{
				return;
			}

			_previousDate = SelectedDate;
			UpdateFilterValue();
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		public ButtonPickerItemViewModel ShowMoreDatesItem { get; protected set; }

		public override async Task<IList<DateTime>> PerformRequest(RequestSettings request)
		{
			return await AccountService.GetAvailableSessionDates(Location, MovieId, CinemaId);
		}

		protected override void OnDataChanged()
		{
			base.OnDataChanged();
			if (DataStatus.IsDataLoaded)
			{
				var dates = Data;

				var visibleDatesCount = ShowMoreDatesPerPage;
				var previousSelectedDate = (SelectedItem as DatePickerItemViewModel)?.Date ?? default;
				// For example, with dates for days 1 to 20 and day 9 selected, nine dates are <= 9
				// and ceil(9/7) = 2, so 14 dates stay visible. With no date selected, the bound is
				// DateTime.MinValue, the count is 0, and the next line raises the result to 7.
				// TakeWhile relies on the dates being in ascending order.
				visibleDatesCount = (int)Math.Ceiling((dates.TakeWhile(i => i <= previousSelectedDate).Count()) / (double)ShowMoreDatesPerPage) * ShowMoreDatesPerPage;  // round up to numbers divisible by 7
				visibleDatesCount = Math.Max(visibleDatesCount, ShowMoreDatesPerPage);	// at least 7

				var subitems = dates.Take(visibleDatesCount).Select(i => new DatePickerItemViewModel(i)).ToList();
				var items = new ObservableCollection<IPickerItemViewModel>(subitems);

				items.Insert(0, DefaultItem);
				if (dates.Count > subitems.Count)
				{
					items.Add(ShowMoreDatesItem);
				}
				Items = items;

				// If the earlier date is not among the visible dates, the selection falls back to
				// the default item.
				var itemToSelect = subitems.FirstOrDefault(i => i.Date == previousSelectedDate) ?? DefaultItem;
				SelectedItem = itemToSelect;
				_todayDate = DateTime.Today;
			}
			else
			{
				var items = new ObservableCollection<IPickerItemViewModel>() { DefaultItem };
				// Without loaded data, this still shows a date set through ForceSetDate next to
				// the default item.
				if (!ReferenceEquals(DefaultItem, SelectedItem))
				{
					items.Add(SelectedItem);
				}
				Items = items;
			}
			UpdateFilterValue();
		}

		/// <summary>
		/// Sets the field directly, so the SelectedItem setter raises nothing. A missing date is
		/// inserted in ascending order into the loaded Data list itself, so OnDataChanged can find
		/// and select it. For example, Data [3, 5, 8] with date 6 stops at i = 2 and becomes [3, 5,
		/// 6, 8]. OnSelectedItemChanged then reports the change if the date differs.
		/// </summary>
		public void ForceSetDate(DateTime? date)
		{
			_selectedItem = date != null ? new DatePickerItemViewModel(date.Value) : DefaultItem;
			_selectedItem.IsSelected = true;
			if (date != null && DataStatus.IsDataLoaded)
			{
				var dates = Data;
				if (!dates.Contains(date.Value))
				{
					var i = 0;
					for (; i < dates.Count; i++)
					{
						if (date < dates[i])
						{
							break;
						}
					}
					dates.Insert(i, date.Value);
				}
			}
			OnDataChanged();
			OnSelectedItemChanged();
			OnPropertyChanged(nameof(SelectedItem));
		}

		private void UpdateFilterValue()
		{
			var filter = SelectedItem.Text;
			if (SelectedItem is DatePickerItemViewModel datepicker)
			{
				filter = datepicker.Date.ToDateString("d");
			}
			FilterValue = filter;
		}

		private void ShowMoreDates()
		{
			Items.Remove(ShowMoreDatesItem);
			var dates = Data;
			// Subtracts one for the default item at index 0, so the count equals the number of
			// dates shown. For example, eight items mean seven dates, so dates 8 to 14 are
			// appended.
			var itemsCount = Items.Count - 1;
			var loadedItems = dates.Skip(itemsCount).Take(ShowMoreDatesPerPage).Select(i => new DatePickerItemViewModel(i)).ToList();

			foreach (var item in loadedItems)
			{
				Items.Add(item);
			}

			itemsCount = Items.Count - 1;
			if (dates.Count > itemsCount)
			{
				Items.Add(ShowMoreDatesItem);
			}
		}

		public void Clear()
		{
			SelectedItem = DefaultItem;
		}

		/// <summary>
		/// Returns null both for the default item and for any item that is not a date item.
		/// </summary>
		public DateTime? SelectedDate
		{
			get
			{
				if (SelectedItem == DefaultItem)
				{
					return null;
				}

				return (SelectedItem as DatePickerItemViewModel)?.Date;
			}
		}

		public event EventHandler SelectionChanged;
	}
}
