/*
 * Top movies tab: after waiting for the filters to initialize, it loads the top list for the
 * selected location and the date chosen in the separate top-movie date filter. Like the
 * now-playing tab, it keeps the location and date of the last accepted change and skips reloads
 * when a filter command brings the same values.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using FreshMvvm;
using System;

namespace Elvinia.Tickets.ViewModels
{
    public class TopMoviesViewModel : MoviesTabViewModel
    {
        private DateTime? _filterDate;
        /// <summary>
        /// Begins as a new LocationCinema, not null, so the first check compares against its
        /// default Id and Type.
        /// </summary>
        private LocationCinema _filterLocation = new LocationCinema();
        public TopMoviesViewModel(MoviesViewModel owner, IAccountService accountService) : base(owner, accountService)
        {
            Title = StringResources.Movies_TopMovies;
        }

        protected override bool CheckIsFilterChanged()
        {
            var selectedLocation = Owner.Filters.SelectedLocation?.Model;
            var selectedDate = Owner.Filters.TopMovieDates.SelectedDate?.Date;
            // Only TopMovieDates is compared here, not Dates, so a change to the regular date
            // alone leaves this tab unreloaded.
            if (_filterLocation?.Id == selectedLocation?.Id &&
                _filterLocation?.Type == selectedLocation?.Type &&
                _filterDate == selectedDate)
                return false;
            _filterLocation = selectedLocation;
            _filterDate = selectedDate;
            return true;
        }

        public override async Task<ICollection<Movie>> PerformRequest(CollectionRequestSettings request)
        {
            await Owner.Filters.WaitWhenInitialized();
            var selectedLocation = Owner.Filters.SelectedLocation?.Model;
            var selectedDate = Owner.Filters.TopMovieDates.SelectedDate?.Date;
            // Values come fresh from the filters after initialization; the stored copies only
            // decide whether a reload happens.
            return await AccountService.GetMoviesTop(selectedLocation, selectedDate);
        }
    }
}
