/*
 * Keeps the date picker of a ticket filter, which is a short visible list of dates with a "show
 * more" button, in step with a full list of bookable dates fetched from the account service. A
 * filter starts either from today's default item or as a copy of a parent filter.
 * RefreshDatesCollection runs only when the filter is enabled and ShouldReloadDates is set, and it
 * rebuilds the visible items around the current selection. Selection changes go through
 * ChangeSelectedDate, which sets DateValue. DateChanged is raised only for changes made through
 * the public SelectedDate setter; internal rebuilds stay silent.
 */
using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.ViewModels.List;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels
{
  public class CommonDateFiltersViewModel : ViewModelBase
  {
    #region Services

    private readonly IAccountService AccountService;

    #endregion Services

    #region Fields

    /// <summary>
    /// Page size used both by the show-more command and by the rounding in
    /// FillVisibleDatesCollection.
    /// </summary>
    protected const int ShowMoreDatesPerPage = 7;

    private DatePickerItemViewModel _defaultDate = new DatePickerItemViewModel(DateTime.Today, Resources.StringResources.Today);
    private DatePickerItemViewModel _selectedDate;
    private DateTime? _dateValue;
    private bool _isDateChangedSilently;

    #endregion Fields

    #region Properties

    #region Collections

    public ObservableRangeCollection<IPickerItemViewModel> DateItems { get; protected set; } = new ObservableRangeCollection<IPickerItemViewModel>();

    #endregion Collections

    #region States

    public LocationCinema Location { get; set; } = new LocationCinema();
    public bool ShouldReloadDates { get; set; }

    public List<DateTime> AvailableDates { get; protected set; }

    public DatePickerItemViewModel SelectedDate
    {
      get => _selectedDate;
      set => ChangeSelectedDate(value, false);
    }

    public DateTime? DateValue
    {
      get => _dateValue;
      set
      {
        // DateChanged fires only when the value really changes and no internal change is in
        // progress.
        if (SetProperty(ref _dateValue, value) && !_isDateChangedSilently)
        {
          DateChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// The public setter passes false, so outside picks raise DateChanged; every internal caller
    /// uses the default true, so the DateValue update stays silent.
    /// </summary>
    protected void ChangeSelectedDate(DatePickerItemViewModel value, bool isInternalChange = true)
    {
      if (_selectedDate != value)
      {
        _selectedDate = value;

        OnPropertyChanged(nameof(SelectedDate));

        if (isInternalChange)
        {
          _isDateChangedSilently = true;
        }

        // The finally clears the silent flag even if the assignment throws, so later user changes
        // still notify.
        try
        {
          DateValue = SelectedDate?.Date;
        }
        finally
        {
          _isDateChangedSilently = false;
        }
      }
    }

    public event EventHandler DateChanged;

    public DatePickerItemViewModel DefaultDate
    {
      get => _defaultDate;
      protected set => SetProperty(ref _defaultDate, value);
    }

    public ButtonPickerItemViewModel ShowMoreDatesItem { get; protected set; }
    public ICommand ShowMoreDatesCommand { get; protected set; }

    #endregion States

    /// <summary>
    /// The enabled flag is read from the parameters, choosing the top-movies flag or the regular
    /// one by IsTopMovies.
    /// </summary>
    public bool IsEnabled => IsTopMovies ? FilterParameters.IsTopDateFilterEnabled : FilterParameters.IsDateFilterEnabled;
    public bool IsTopMovies { get; set; }

    public FilterParameters FilterParameters { get; set; }

    #endregion Properties

    #region Construction

    public CommonDateFiltersViewModel(
      IAccountService accountService,
      CommonDateFiltersViewModel parent,
      FilterParameters parameters,
      bool isTopMoviesFilter)
    {
      AccountService = accountService;
      FilterParameters = parameters;
      IsTopMovies = isTopMoviesFilter;

      // Must run before InheritParentFilter, which maps the parent's button onto this instance's
      // ShowMoreDatesItem.
      InitDatePicker();

      if (parent == null)
      {
        DateItems = new ObservableRangeCollection<IPickerItemViewModel>()
        {
          DefaultDate
        };
        SelectedDate = DefaultDate;
      }
      else
      {
        InheritParentFilter(parent);
      }
    }

    private void InheritParentFilter(CommonDateFiltersViewModel parentFilter)
    {
      ShouldReloadDates = parentFilter.ShouldReloadDates;
      // The same list instance is shared with the parent, so dates inserted by ForceSetDate show
      // in both filters.
      AvailableDates = parentFilter.AvailableDates;

      // Date items are cloned with their selection and text, the parent's button becomes this
      // filter's button, and any other item type becomes null.
      DateItems = new ObservableRangeCollection<IPickerItemViewModel>(
        parentFilter.DateItems.Select<IPickerItemViewModel, IPickerItemViewModel>(i =>
        {
          switch (i)
          {
            case DatePickerItemViewModel d:
              return new DatePickerItemViewModel(d.Date, d.Hint)
              {
                IsSelected = d.IsSelected,
                Text = d.Text,
              };

            default:
              return
                i == parentFilter.ShowMoreDatesItem
                ? ShowMoreDatesItem
                : null;
          }
        }));

      var dateItems = DateItems.OfType<DatePickerItemViewModel>().ToList();

      // Today's item is kept as default only if the parent's default date is not among the cloned
      // items.
      DefaultDate =
        dateItems.FirstOrDefault(i => i.Date == parentFilter.DefaultDate.Date) ??
        DefaultDate;

      var selectedDate =
        dateItems.FirstOrDefault(i => i.Date == parentFilter.SelectedDate.Date) ??
        DefaultDate;

      ChangeSelectedDate(selectedDate);
    }

    private void InitDatePicker()
    {
      ICommand showMoreDatesCommand = new ActionCommand(() =>
      {
        // With no date items lastDate is null; comparisons with null are false, so SkipWhile then
        // skips nothing and paging starts from the first available date.
        var lastDate = DateItems.OfType<DatePickerItemViewModel>().LastOrDefault()?.Date;
        var dateItems = AvailableDates
          .SkipWhile(i => i.Date <= lastDate)
          .Take(ShowMoreDatesPerPage)
          .Select(i => new DatePickerItemViewModel(i))
          .ToList();

        // The button is removed and then appended again after the new page, so it always stays
        // last.
        DateItems.Remove(ShowMoreDatesItem);
        DateItems.AddRange(dateItems);

        var realLastDate = dateItems.LastOrDefault()?.Date;
        // If the page came back empty, realLastDate is null, Any finds nothing and the button is
        // not added back.
        var hasMoreDates = AvailableDates.Any(i => i.Date > realLastDate);
        if (hasMoreDates)
          DateItems.Add(ShowMoreDatesItem);
      });

      ShowMoreDatesCommand = showMoreDatesCommand;
      ShowMoreDatesItem = new ButtonPickerItemViewModel(StringResources.Picker_ShowMoreDates)
      {
        Command = showMoreDatesCommand,
      };
    }

    #endregion Construction

    #region Methods

    #region Reloading

    public void StartReloading()
    {
      InitializationTask = ReloadFilters();
    }

    private async Task ReloadFilters()
    {
      await RefreshDatesCollection();
    }

    /// <summary>
    /// Stays null until StartReloading is called.
    /// </summary>
    public Task InitializationTask { get; private set; }

    /// <summary>
    /// Waits for the last reload started by StartReloading and swallows any exception it throws.
    /// </summary>
    public async Task WaitWhenInitialized()
    {
      try
      {
        await InitializationTask;
      }
      catch (Exception)
      {
      }
    }

    #endregion Reloading

    #region Dates

    public async Task RefreshDatesCollection()
    {
      if (!IsEnabled || !ShouldReloadDates)
        return;

      try
      {
        // Dates are fetched only with the location filter on; otherwise the existing
        // AvailableDates, for example ones added by ForceSetDate, are shown as they are.
        if (FilterParameters.IsLocationFilterEnabled)
        {
          var availableDates = await AccountService.GetAvailableSessionDates(
            Location,
            FilterParameters.MovieId,
            Location?.Id == null ? FilterParameters.CinemaId : null,
            FilterParameters.IsComingSoon,
            isTopMovies: IsTopMovies);

          AvailableDates = availableDates;
        }
      }
      catch
      {
        // On failure ShouldReloadDates stays true, so the next refresh retries.
        return;
      }

      ShouldReloadDates = false;
      FillVisibleDatesCollection();
    }

    public void TryChangeDate(DateTime? date)
    {
      if (!IsEnabled)
        return;

      // A null date means the default date, which is today unless changed.
      date = date ?? DefaultDate.Date;

      // A date not among AvailableDates, or a null AvailableDates list, leaves the selection
      // unchanged.
      if (AvailableDates?.Any(d => d.Date == date) == true)
      {
        ForceSetDate(date.Value);
      }
    }

    public void ForceSetDate(DateTime date)
    {
      // One item or fewer means only the initial default is shown, so the list is replaced by the
      // single requested date.
      if (DateItems.Count <= 1) //Устанавливаем первоначальную дату
      {
        var dateItem = date.Date == DateTime.Today
          ? DefaultDate
          : new DatePickerItemViewModel(date);

        DateItems.Clear();
        DateItems.Add(dateItem);

        ChangeSelectedDate(dateItem);
        // The date is kept among the available ones, so that a refresh that fetches none (the
        // location filter is off) still lists and selects it.
        AvailableDates = (AvailableDates ?? new List<DateTime>()).Union(new[] { date }).OrderBy(d => d).ToList();
      }
      else //Дополнительно вставляем дату
      {
        var dates = AvailableDates;
        if (!dates.Contains(date))
        {
          // Linear scan for the first later date keeps the list ascending: for [1, 3, 5] and 4 the
          // index is 2, giving [1, 3, 4, 5].
          int index = 0;
          for (; index < dates.Count; index++)
          {
            if (date < dates[index])
              break;
          }

          dates.Insert(index, date);
        }

        // The backing field is set without events so that FillVisibleDatesCollection reads it as
        // the selection to keep; that method then selects the matching rebuilt item through
        // ChangeSelectedDate.
        _selectedDate = new DatePickerItemViewModel(date);
        FillVisibleDatesCollection();
      }
    }

    private void FillVisibleDatesCollection()
    {
      var dates = AvailableDates ?? new List<DateTime>();

      var oldSelectedDate = (SelectedDate ?? DefaultDate).Date;
      // Shows enough whole pages to reach the selection: with 10 dates and the selection at the
      // 9th, the 9 dates up to it give ceil(9/7)=2 pages, so 14 dates are taken and all 10 are
      // shown.
      var index = (int)Math.Ceiling(dates.TakeWhile(i => i <= oldSelectedDate).Count() / (double)ShowMoreDatesPerPage) * ShowMoreDatesPerPage;

      // If the selection precedes every date, the count is 0, so at least one page of 7 is still
      // shown.
      index = Math.Max(index, ShowMoreDatesPerPage);

      var dateItems = dates
          .Take(index)
          .Select(i => i == DateTime.Today ? DefaultDate : new DatePickerItemViewModel(i))
          .ToList();

      DateItems.Clear();
      DateItems.AddRange(dateItems);

      // The button is added only when some dates were cut off: 10 dates with 7 shown get the
      // button.
      if (dates.Count > DateItems.Count)
        DateItems.Add(ShowMoreDatesItem);

      // Falls back to the first shown date, then to the default when the list is empty.
      var dateItem =
        dateItems.FirstOrDefault(i => i.Date == oldSelectedDate) ??
        dateItems.FirstOrDefault() ??
        DefaultDate;

      ChangeSelectedDate(dateItem);
    }

    #endregion Dates

    /// <summary>
    /// Today's item is replaced and selected silently, and the flag makes the next
    /// RefreshDatesCollection fetch dates again.
    /// </summary>
    public void ReloadIfDayPassed() //Если сутки прошли - аннулируем UI даты
    {
      DefaultDate = new DatePickerItemViewModel(DateTime.Today, Resources.StringResources.Today);
      ChangeSelectedDate(DefaultDate);

      ShouldReloadDates = true;
    }

    #endregion Methods
  }
}
