/*
 * Keeps the state of a filter screen: a location picker, two date filters, and a movie-month and
 * an event-month picker, all filled through IAccountService. Lists are reloaded lazily:
 * ShouldReload flags mark stale lists, and ReloadFilters, started by StartReloading, fetches only
 * the flagged ones, locations first and then dates and months in parallel. A filter built with a
 * parent copies the parent's lists and selections and registers as its child, so each parent
 * reload also flags and reloads its children. Picking a location pushes it into both date filters,
 * and a date chosen in one date filter is passed to the other.
 */
using BaseTools.Core;
using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using FreshMvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels
{
    public class SimpleFiltersViewModel : ViewModelBase
    {
        protected readonly IAccountService AccountService;

        /// <summary>
        /// The five flags go into one FilterParameters instance that both date filters receive, so
        /// both see the same settings. The date filters must exist before SelectedLocation is
        /// assigned, because the setter copies the chosen location into them.
        /// </summary>
        public SimpleFiltersViewModel(IAccountService accountService,
            bool isLocationFilterEnabled,
            bool isDateFilterEnabled,
            bool isMovieMonthFilterEnabled,
            bool isEventMonthFitlerEnabled,
            bool isTopDatesEnabled,
            SimpleFiltersViewModel parentFilter = null)
        {
            ParentFilter = parentFilter;
            AccountService = accountService;

            FilterParameters = new FilterParameters
            {
                IsTopDateFilterEnabled = isTopDatesEnabled,
                IsLocationFilterEnabled = isLocationFilterEnabled,
                IsDateFilterEnabled = isDateFilterEnabled,
                IsMovieMonthFilterEnabled = isMovieMonthFilterEnabled,
                IsEventMonthFilterEnabled = isEventMonthFitlerEnabled,
            };

            // Date filters
            Dates = new CommonDateFiltersViewModel(accountService, parentFilter?.Dates, FilterParameters, false)
            {
                Location = SelectedLocation?.Model
            };
            // SelectedLocation is still null at this point, so both date filters start with a null
            // Location. The SelectedLocation assignments further down fill it in through the
            // setter.
            TopMovieDates = new CommonDateFiltersViewModel(accountService, null, FilterParameters, true);
            TopMovieDates.Location = SelectedLocation?.Model;
            TopMovieDates.IsTopMovies = true;

            // Both date filters are kept in one list so that Dates_DateChanged can pass a change
            // from either one to the other.
            DateFilters = new List<CommonDateFiltersViewModel> { Dates, TopMovieDates };
            foreach (var iDateFilter in DateFilters)
            {
                iDateFilter.DateChanged += Dates_DateChanged;
            }

            // Pickers
            InitMovieMonthPicker();
            // Both pickers are built before InheritParentFilter runs. It replaces the parent's
            // show-more items with this instance's ShowMoreMovieMonthsItem and
            // ShowMoreEventMonthsItem, which would otherwise still be null.
            InitEventMonthPicker();

            // Filter selections
            LocationItems = new List<LocationPickerItemViewModel>();
            // Without a parent, each month list holds only its all-months default and every flag
            // is set, so the first ReloadFilters fetches everything.
            if (parentFilter == null)
            {
                MovieMonthItems = new ObservableRangeCollection<IPickerItemViewModel>
                {
                    DefaultMovieMonth,
                };

                EventMonthItems = new ObservableRangeCollection<IPickerItemViewModel>
                {
                    DefaultEventMonth,
                };
                // Going through the setter copies the all-locations model into both date filters
                // when it differs from their current Location.
                SelectedLocation = AllLocationsPicker;
                SelectedMovieMonth = DefaultMovieMonth;
                SelectedEventMonth = DefaultEventMonth;

                ShouldReloadLocations = true;
                ShouldReloadMovieMonths = true;
                ShouldReloadEventMonths = true;
                Dates.ShouldReloadDates = true;
                TopMovieDates.ShouldReloadDates = true;
            }
            else
            {
                InheritParentFilter(parentFilter);
            }

            // InheritParentFilter can leave the selection null, either when the parent's
            // LocationItems is null or when no copied entry matches the parent's choice. The
            // fallback lets the two lines below read SelectedLocation.Model.
            if (SelectedLocation == null)
            {
                SelectedLocation = AllLocationsPicker;
            }

            // All-cinemas is marked when a single cinema is chosen, and all-locations when a
            // single location is chosen. Both are cleared when one of the "all" entries is itself
            // chosen.
            AllCinemasPicker.IsSubitemSelected = SelectedLocation.Model.Type == LocationCinemaType.Cinema;
            AllLocationsPicker.IsSubitemSelected = SelectedLocation.Model.Type == LocationCinemaType.Location;
        }

        public bool ShouldReloadLocations { get; protected set; }
        public List<LocationPickerItemViewModel> LocationItems
        {
            get => _locationItems;
            set => SetProperty(ref _locationItems, value);
        }
        /// <summary>
        /// The setter acts only when SetProperty reports a real change. A date filter is updated
        /// and flagged for reload only if its Location differs in Id or Type, which avoids
        /// refetching dates for the same place. The value must be non-null here, because
        /// model.Model is read without a check.
        /// </summary>
        public LocationPickerItemViewModel SelectedLocation
        {
            get => _selectedLocation;
            set
            {
                if (SetProperty(ref _selectedLocation, value))
                {
                    var model = SelectedLocation;
                    if (Dates != null)
                    {
                        if (Dates.Location?.Id != model.Model.Id ||
                            Dates.Location?.Type != model.Model.Type)
                        {
                            Dates.Location = model.Model;
                            Dates.ShouldReloadDates = true;
                        }
                    }
                    if (TopMovieDates != null)
                    {
                        if (TopMovieDates.Location?.Id != model.Model.Id ||
                            TopMovieDates.Location?.Type != model.Model.Type)
                        {
                            TopMovieDates.Location = model.Model;
                            TopMovieDates.ShouldReloadDates = true;
                        }
                    }

                    // If the model matches neither helper, both sub-item markers keep their
                    // previous values.
                    if (Elvinia.Tickets.Data.Models.LocationCinema.IsForLocations(value.Model))
                    {
                        AllLocationsPicker.IsSubitemSelected = true;
                        AllCinemasPicker.IsSubitemSelected = false;
                    }
                    else if (Elvinia.Tickets.Data.Models.LocationCinema.IsForCinemas(value.Model))
                    {
                        AllCinemasPicker.IsSubitemSelected = true;
                        AllLocationsPicker.IsSubitemSelected = false;
                    }
                }
            }
        }
        public LocationPickerItemViewModel DefaultLocation => AllLocationsPicker;
        public LocationCinema Location => SelectedLocation?.Model;
        /// <summary>
        /// A null location is ignored. The new wrapper is not one of the LocationItems instances;
        /// the next locations reload matches the selection by Type and Id and switches to the list
        /// entry.
        /// </summary>
        public void SetStoredLocation(LocationCinema location)
        {
            if (location == null)
                return;
            SelectedLocation = new LocationPickerItemViewModel(location);
        }

        public bool ShouldReloadCinemas { get; protected set; }
        public List<LocationPickerItemViewModel> CinemaItems
        {
            get => _cinemaItems;
            set => SetProperty(ref _cinemaItems, value);
        }

        /// <summary>
        /// Dates follows the parent's Dates, while TopMovieDates is always built without a parent
        /// and with IsTopMovies set.
        /// </summary>
        public CommonDateFiltersViewModel Dates { get; private set; }
        public CommonDateFiltersViewModel TopMovieDates { get; private set; }

        public bool ShouldReloadMovieMonths { get; protected set; }
        /// <summary>
        /// Holds every month the service returned, whereas MovieMonthItems shows only the pages
        /// loaded so far. A child filter shares this list with its parent.
        /// </summary>
        protected List<DateTime> AvailableMovieMonths { get; set; }
        public ObservableRangeCollection<IPickerItemViewModel> MovieMonthItems { get; protected set; } = new ObservableRangeCollection<IPickerItemViewModel>();
        /// <summary>
        /// The default item has no Date and stands for all months. It is always the first entry of
        /// MovieMonthItems.
        /// </summary>
        public MonthPickerItemViewModel DefaultMovieMonth { get; protected set; } = new MonthPickerItemViewModel(StringResources.Picker_AllMonths);
        public MonthPickerItemViewModel SelectedMovieMonth
        {
            get => _selectedMovieMonth;
            set => SetProperty(ref _selectedMovieMonth, value);
        }
        public ButtonPickerItemViewModel ShowMoreMovieMonthsItem { get; protected set; }
        public ICommand ShowMoreMovieMonthsCommand { get; protected set; }

        public bool ShouldReloadEventMonths { get; protected set; }
        protected List<DateTime> AvailableEventMonths { get; set; }
        public ObservableRangeCollection<IPickerItemViewModel> EventMonthItems { get; protected set; } = new ObservableRangeCollection<IPickerItemViewModel>();
        public MonthPickerItemViewModel DefaultEventMonth { get; protected set; } = new MonthPickerItemViewModel(StringResources.Picker_AllMonths);
        public MonthPickerItemViewModel SelectedEventMonth
        {
            get => _selectedEventMonth;
            set => SetProperty(ref _selectedEventMonth, value);
        }
        public ButtonPickerItemViewModel ShowMoreEventMonthsItem { get; protected set; }
        public ICommand ShowMoreEventMonthsCommand { get; protected set; }

        public SimpleFiltersViewModel ParentFilter { get; private set; }

        public FilterParameters FilterParameters { get; }

        /// <summary>
        /// Holds the day of the last check, so that ReloadIfDayPassed can tell when the date has
        /// rolled over since then.
        /// </summary>
        protected DateTime OldToday { get; set; } = DateTime.Today;

        /// <summary>
        /// The day check runs first, so that date and month flags are already set when the reload
        /// reads them.
        /// </summary>
        protected override void OnNavigatedToView()
        {
            base.OnNavigatedToView();

            ReloadIfDayPassed();
            StartReloading();
        }

        /// <summary>
        /// Only flags are set here; nothing is fetched until StartReloading runs.
        /// </summary>
        public void EnqueueUpdate()
        {
            // Invalidate all filter values
            ShouldReloadLocations = true;
            EnqueueUpdateDates();
            ShouldReloadMovieMonths = true;
            ShouldReloadEventMonths = true;
        }

        public void EnqueueUpdateDates()
        {
            Dates.ShouldReloadDates = true;
            TopMovieDates.ShouldReloadDates = true;
        }

        /// <summary>
        /// Each call replaces InitializationTask without cancelling a reload that is still running.
        /// WaitWhenInitialized awaits whichever task was stored last.
        /// </summary>
        public void StartReloading()
        {
            InitializationTask = ReloadFilters();
        }

        /// <summary>
        /// Locations are awaited first, because a refresh may change SelectedLocation, and the
        /// setter then updates the date filters' Location before their dates are fetched. A child
        /// is reloaded only after this filter's LocationItems is fresh, because the child copies
        /// that list. A failure in any of the four tasks surfaces through InitializationTask.
        /// </summary>
        private async Task ReloadFilters()
        {
            await RefreshLocationsCollection();
            var tasks = new List<Task>
            {
                Dates.RefreshDatesCollection(),
                TopMovieDates.RefreshDatesCollection(),
                RefreshMovieMonthsCollection(),
                RefreshEventMonthsCollection()
            };

            var batDependantFilters = new List<SimpleFiltersViewModel>();
            foreach (var iDependantFilter in ChildSimpleFilters)
            {
                try
                {
                    iDependantFilter.EnqueueUpdate();
                    iDependantFilter.StartReloading();
                }
                catch
                {
                    batDependantFilters.Add(iDependantFilter);
                }
            }
            // Children whose calls threw are removed only after the loop, because changing a List
            // while a foreach walks it throws.
            batDependantFilters.ForEach(s => ChildSimpleFilters.Remove(s));
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Filled only by AddChildFilter from a child's constructor. Entries stay until a reload
        /// throws for them.
        /// </summary>
        private readonly List<SimpleFiltersViewModel> ChildSimpleFilters = new List<SimpleFiltersViewModel>();

        public Task InitializationTask { get; private set; }

        /// <summary>
        /// All failures are swallowed, including the NullReferenceException from awaiting a null
        /// InitializationTask. So this returns normally even if StartReloading was never called.
        /// </summary>
        public async Task WaitWhenInitialized()
        {
            try
            {
                await InitializationTask;
            }
            catch (Exception)
            {
                // Previous task was failed
            }
        }

        /// <summary>
        /// With a parent, the parent's current list is copied. Without one, a logged-in user gets
        /// the all-cinemas entry and favourite cinemas first, then everyone gets all-locations and
        /// the locations. If a fetch fails, the method returns with the flag still set and the old
        /// list kept, so the next reload tries again.
        /// </summary>
        private async Task RefreshLocationsCollection()
        {
            if (FilterParameters.IsLocationFilterEnabled && ShouldReloadLocations)
            {
                var oldSelectedLocation = SelectedLocation?.Model;
                var locationList = new List<LocationPickerItemViewModel>();

                try
                {
                    if (ParentFilter != null)
                    {
                        // Each parent entry becomes a new item for this filter; an all-locations
                        // entry maps to this filter's AllLocationsPicker.
                        locationList.AddRange(
                            ParentFilter.LocationItems.Select(
                                p => p.Model.Type == LocationCinemaType.AllCinemas
                                ? (LocationPickerItemViewModel)new AllCinemasPickerItemViewModel()
                                : (p.Model.Type == LocationCinemaType.AllLocations
                                        ? AllLocationsPicker
                                        : new LocationPickerItemViewModel(p.Model))));
                    }
                    else
                    {
                        if (AccountService.IsLoggedIn)
                        {
                            locationList.Add(AllCinemasPicker);

                            // Only entries with IsFavorite set are kept, each wrapped as a
                            // Cinema-type LocationCinema.
                            var favoriteCinemas = await AccountService.FetchFavoriteCinemas();
                            locationList.AddRange(
                                favoriteCinemas
                                .Where(j => j.IsFavorite)
                                .Select(i => new LocationPickerItemViewModel(
                                    new LocationCinema
                                    {
                                        Id = i.Id,
                                        Name = i.Name,
                                        Type = LocationCinemaType.Cinema
                                    })));
                        }

                        locationList.Add(AllLocationsPicker);

                        var locations = await AccountService.GetLocations();
                        locationList.AddRange(locations.Select(i => new LocationPickerItemViewModel(i)));
                    }
                }
                catch
                {
                    // Something unexpected happen here
                    return;
                }

                LocationItems = locationList;

                // The flag is cleared only after the new list is in place.
                ShouldReloadLocations = false;

                // The previous choice is kept if an entry with the same Type and Id still exists.
                // For example, a cinema that is no longer a favourite falls back to the
                // all-locations entry.
                SelectedLocation = LocationItems.FirstOrDefault(i =>
                    i.Model?.Type == oldSelectedLocation?.Type
                    && i.Model?.Id == oldSelectedLocation?.Id)
                    ?? LocationItems.FirstOrDefault(i => i.Model?.Type == LocationCinemaType.AllLocations);
                // The markers are set again here because the setter does nothing when the same
                // instance is assigned again.
                AllLocationsPicker.IsSubitemSelected = SelectedLocation != null ? SelectedLocation.Model.Type == LocationCinemaType.Location : false;
                AllCinemasPicker.IsSubitemSelected = SelectedLocation?.Model.Type == LocationCinemaType.Cinema;
            }
        }

        /// <summary>
        /// Create trivial copies of filters and add them to current collections.
        /// Triviality relates to item identification property - DateValue.
        /// </summary>
        private void InheritParentFilter(SimpleFiltersViewModel parentFilter)
        {
            // Registering as a child makes the parent's ReloadFilters flag and reload this filter
            // too. The flags are copied, so lists the parent has already loaded are not fetched
            // again until the next reload.
            parentFilter.AddChildFilter(this);

            ShouldReloadLocations = parentFilter.ShouldReloadLocations;
            ShouldReloadMovieMonths = parentFilter.ShouldReloadMovieMonths;
            ShouldReloadEventMonths = parentFilter.ShouldReloadEventMonths;
            AvailableMovieMonths = parentFilter.AvailableMovieMonths;
            AvailableEventMonths = parentFilter.AvailableEventMonths;

            // LocationItems is the empty list made in the constructor, so AddRange fills it. Any
            // Type not handled in the switch leaves a null entry.
            if (parentFilter.LocationItems != null)
            {
                AllCinemasPicker.IsSubitemSelected = false;
                AllLocationsPicker.IsSubitemSelected = false;

                LocationItems.AddRange(parentFilter.LocationItems.Select(i => {
                    LocationPickerItemViewModel item = null;
                    switch (i.Model.Type)
                    {
                        case LocationCinemaType.AllCinemas:
                            {
                                item = AllCinemasPicker;
                                break;
                            }
                        case LocationCinemaType.AllLocations:
                            {
                                item = AllLocationsPicker;
                                break;
                            }
                        case LocationCinemaType.Location:
                        case LocationCinemaType.Cinema:
                            item = new LocationPickerItemViewModel(i.Model);
                            break;
                    }
                    return item;
                }));

                // The parent's choice is found by Type and Id. If nothing matches, the
                // constructor's fallback picks all-locations.
                if (parentFilter.SelectedLocation != null)
                {
                    SelectedLocation = LocationItems.FirstOrDefault(l =>
                        l.Model.Type == parentFilter.SelectedLocation.Model.Type
                        && l.Model.Id == parentFilter.SelectedLocation.Model.Id);
                }
            }

            // Dated items are copied with their date, text and selection state, and the undated
            // default is rebuilt from its text. The parent's show-more button becomes this
            // filter's own button; any other item kind becomes null.
            MovieMonthItems = new ObservableRangeCollection<IPickerItemViewModel>(parentFilter.MovieMonthItems.Select(i =>
            {
                return i is MonthPickerItemViewModel item
                    ? (item.Date == null
                        ? new MonthPickerItemViewModel(item.Text) { IsSelected = item.IsSelected }
                        : new MonthPickerItemViewModel(item.Date.Value) { IsSelected = item.IsSelected, Text = item.Text })
                    : (i == parentFilter.ShowMoreMovieMonthsItem
                        ? ShowMoreMovieMonthsItem
                        : (IPickerItemViewModel)null);
            }));
            EventMonthItems = new ObservableRangeCollection<IPickerItemViewModel>(parentFilter.EventMonthItems.Select(i =>
            {
                return i is MonthPickerItemViewModel item
                    ? (item.Date == null
                        ? new MonthPickerItemViewModel(item.Text) { IsSelected = item.IsSelected }
                        : new MonthPickerItemViewModel(item.Date.Value) { IsSelected = item.IsSelected, Text = item.Text })
                    : (i == parentFilter.ShowMoreEventMonthsItem
                        ? ShowMoreEventMonthsItem
                        : (IPickerItemViewModel)null);
            }));

            // The parent's lists start with its default item, in both the constructor and the
            // refresh methods, so the first copy becomes this filter's default.
            DefaultMovieMonth = (MonthPickerItemViewModel)MovieMonthItems.FirstOrDefault();
            DefaultEventMonth = (MonthPickerItemViewModel)EventMonthItems.FirstOrDefault();
            // The match is by Date. A parent default has a null Date, and null == null selects the
            // first undated item, which is the copied default.
            SelectedMovieMonth = MovieMonthItems.OfType<MonthPickerItemViewModel>().FirstOrDefault(i => i.Date == parentFilter.SelectedMovieMonth.Date) ?? DefaultMovieMonth;
            SelectedEventMonth = EventMonthItems.OfType<MonthPickerItemViewModel>().FirstOrDefault(i => i.Date == parentFilter.SelectedEventMonth.Date) ?? DefaultEventMonth;
        }

        /// <summary>
        /// Attach dependant filter to be updated with current...
        /// </summary>
        private void AddChildFilter(SimpleFiltersViewModel simpleFilter)
        {
            ChildSimpleFilters.Add(simpleFilter);
        }

        /// <summary>
        /// Appends the next page of months. For example, with 14 months available, a refresh shows
        /// the first 6 and the button. One press skips months up to the 6th, adds the 7th to 12th,
        /// and puts the button back because the 13th is later. A second press adds the last two
        /// months and leaves the button out.
        /// </summary>
        private void InitMovieMonthPicker()
        {
            var showMoreCommand = new ActionCommand(() =>
            {
                var lastDate = MovieMonthItems.OfType<MonthPickerItemViewModel>().LastOrDefault()?.Date;
                // If no dated item is shown, lastDate is null, the comparison is false, and paging
                // starts from the first month.
                var nextItems = AvailableMovieMonths.SkipWhile(i => i.Date <= lastDate).Take(ShowMoreMonthsPerPage).Select(i => new MonthPickerItemViewModel(i)).ToList();

                // The button is removed before adding items, so that it stays the last entry.
                MovieMonthItems.Remove(ShowMoreMovieMonthsItem);
                MovieMonthItems.AddRange(GroupMonthItems(nextItems, lastDate?.Year));

                var lastDate2 = nextItems.LastOrDefault()?.Date;
                // If the page was empty, lastDate2 is null, Any returns false, and the button is
                // not added back.
                if (AvailableMovieMonths.Any(i => i.Date > lastDate2))
                {
                    MovieMonthItems.Add(ShowMoreMovieMonthsItem);
                }
            });

            ShowMoreMovieMonthsCommand = showMoreCommand;
            ShowMoreMovieMonthsItem = new ButtonPickerItemViewModel(StringResources.Picker_ShowMoreDates)
            {
                Command = showMoreCommand
            };
        }

        /// <summary>
        /// Same paging as the movie-month picker, applied to the event-month lists.
        /// </summary>
        private void InitEventMonthPicker()
        {
            var showMoreCommand = new ActionCommand(() =>
            {
                var lastDate = EventMonthItems.OfType<MonthPickerItemViewModel>().LastOrDefault()?.Date;
                var nextItems = AvailableEventMonths.SkipWhile(i => i.Date <= lastDate).Take(ShowMoreMonthsPerPage).Select(i => new MonthPickerItemViewModel(i)).ToList();

                EventMonthItems.Remove(ShowMoreEventMonthsItem);
                EventMonthItems.AddRange(GroupMonthItems(nextItems, lastDate?.Year));

                var lastDate2 = nextItems.LastOrDefault()?.Date;
                if (AvailableEventMonths.Any(i => i.Date > lastDate2))
                {
                    EventMonthItems.Add(ShowMoreEventMonthsItem);
                }
            });

            ShowMoreEventMonthsCommand = showMoreCommand;
            ShowMoreEventMonthsItem = new ButtonPickerItemViewModel(StringResources.Picker_ShowMoreDates)
            {
                Command = showMoreCommand
            };
        }

        /// <summary>
        /// Month availability depends on FilterParameters.MovieId. After a fetch failure, the old
        /// items stay and the flag stays set. The selection first keeps the old dated month if it
        /// is still on the first page. Otherwise it takes the first shown month with the current
        /// UTC month number, in any year, and failing that the default.
        /// </summary>
        private async Task RefreshMovieMonthsCollection()
        {
            // Refresh movie months collection
            if (FilterParameters.IsMovieMonthFilterEnabled
                && ShouldReloadMovieMonths)
            {
                var oldSelectedDate = SelectedMovieMonth;
                var items = new List<MonthPickerItemViewModel> { DefaultMovieMonth };

                try
                {
                    var movieId = FilterParameters.MovieId;
                    AvailableMovieMonths = await AccountService.GetAvailableMovieMonths(movieId, true);
                }
                catch
                {
                    return;
                }

                ShouldReloadMovieMonths = false;
                MovieMonthItems.Clear();
                items.AddRange(AvailableMovieMonths.Take(ShowMoreMonthsPerPage).Select(i => new MonthPickerItemViewModel(i)));
                MovieMonthItems.AddRange(GroupMonthItems(items));

                // The button appears only when the months fill more than one page.
                if (AvailableMovieMonths.Count > ShowMoreMonthsPerPage)
                {
                    MovieMonthItems.Add(ShowMoreMovieMonthsItem);
                }

                SelectedMovieMonth = items.FirstOrDefault(i => oldSelectedDate.Date.HasValue && i.Date == oldSelectedDate.Date)
                    ?? items.FirstOrDefault(i => i.Date.HasValue && i.Date.Value.Month == DateTime.UtcNow.Month)
                    ?? DefaultMovieMonth;
            }
        }

        /// <summary>
        /// Unlike movie months, no movie id is passed, and no current-month choice is made.
        /// </summary>
        private async Task RefreshEventMonthsCollection()
        {
            // Refresh event months collection
            if (FilterParameters.IsEventMonthFilterEnabled
                && ShouldReloadEventMonths)
            {
                var oldSelectedDate = SelectedEventMonth;
                var items = new List<MonthPickerItemViewModel> { DefaultEventMonth };

                try
                {
                    AvailableEventMonths = await AccountService.GetAvailableEventMonths();
                }
                catch
                {
                    return;
                }

                ShouldReloadEventMonths = false;
                EventMonthItems.Clear();
                items.AddRange(AvailableEventMonths.Take(ShowMoreMonthsPerPage).Select(i => new MonthPickerItemViewModel(i)));
                EventMonthItems.AddRange(GroupMonthItems(items));

                if (AvailableEventMonths.Count > ShowMoreMonthsPerPage)
                {
                    EventMonthItems.Add(ShowMoreEventMonthsItem);
                }

                // Keep the oldSelectedDate if still in items
                SelectedEventMonth = items.FirstOrDefault(i => i.Date == oldSelectedDate.Date) ?? DefaultEventMonth;
            }
        }

        /// <summary>
        /// Lazily inserts a year header before the first month of each new year; undated items pass
        /// through without changing the tracked year. Seeding year with the last shown year keeps
        /// an appended page in the same year from repeating the header. A page that crosses into
        /// the next year gets a header right before its first month of that year.
        /// </summary>
        private static IEnumerable<IPickerItemViewModel> GroupMonthItems(IEnumerable<MonthPickerItemViewModel> items, int? year = null)
        {
            foreach (var item in items)
            {
                if (item.Date != null)
                {
                    if (year != item.Date.Value.Year)
                    {
                        year = item.Date.Value.Year;
                        yield return new GroupPickerItemViewModel(item.Date.Value.ToString("yyyy"));
                    }
                }

                yield return item;
            }
        }

        /// <summary>
        /// Only flags are set here; the reload itself starts separately, as in OnNavigatedToView.
        /// The date filters decide for themselves what a new day means for them.
        /// </summary>
        protected void ReloadIfDayPassed()
        {
            if (OldToday != DateTime.Today)
            {
                OldToday = DateTime.Today;
                Dates.ReloadIfDayPassed();
                TopMovieDates.ReloadIfDayPassed();
                ShouldReloadMovieMonths = true;
                ShouldReloadEventMonths = true;
            }
        }


        /// <summary>
        /// Sets the size of both the first page and each show-more step.
        /// </summary>
        protected const int ShowMoreMonthsPerPage = 6;


        /// <summary>
        /// These instances are reused across reloads, so their sub-item markers live on one object
        /// the setters can always reach.
        /// </summary>
        protected readonly AllLocationsPickerItemViewModel AllLocationsPicker = new AllLocationsPickerItemViewModel();

        protected readonly AllCinemasPickerItemViewModel AllCinemasPicker = new AllCinemasPickerItemViewModel();

        private LocationPickerItemViewModel _selectedLocation;

        private List<LocationPickerItemViewModel> _locationItems = new List<LocationPickerItemViewModel>();


        private List<LocationPickerItemViewModel> _cinemaItems = new List<LocationPickerItemViewModel>();


        private MonthPickerItemViewModel _selectedMovieMonth;
        private MonthPickerItemViewModel _selectedEventMonth;

        private List<CommonDateFiltersViewModel> DateFilters { get; set; }

        /// <summary>
        /// The sender's DateValue is offered to every other date filter through TryChangeDate. The
        /// sender itself is skipped because it already holds that value.
        /// </summary>
        private void Dates_DateChanged(object sender, EventArgs e)
        {
            var initiator = (CommonDateFiltersViewModel)sender;
            var selectedDate = initiator.DateValue;

            foreach (var iDateFilter in DateFilters)
            {
                if (iDateFilter != initiator)
                {
                    iDateFilter.TryChangeDate(selectedDate);
                }
            }
        }
    }
}
