/*
 * Now-playing tab: after waiting for the filters to initialize, it loads movies for the selected
 * location and the date chosen in the regular date filter. It remembers the location and date of
 * the last accepted change, so a filter command with the same values does not reload the tab.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elvinia.Tickets.ViewModels
{
    public class NowPlayingViewModel : MoviesTabViewModel
    {
        private DateTime? _filterDate;
        /// <summary>
        /// Starts as a new LocationCinema rather than null, so the first comparison uses that
        /// object's default Id and Type.
        /// </summary>
        private LocationCinema _filterLocation = new LocationCinema();

        public NowPlayingViewModel(MoviesViewModel owner, IAccountService accountService) : base(owner, accountService)
        {
            Title = StringResources.Movies_NowPlaying;
        }

        protected override bool CheckIsFilterChanged()
        {
            var selectedLocation = Owner.Filters.SelectedLocation?.Model;
            var selectedDate = Owner.Filters.Dates.SelectedDate?.Date;
            // Locations match by Id and Type, not by reference. New values are stored only when
            // something differs, so a repeat call with the same selection returns false.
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
            var selectedDate = Owner.Filters.Dates.SelectedDate?.Date;
            // The filters are read again after the wait instead of using the stored values, which
            // only gate reloads.
            return await AccountService.GetMovies(selectedLocation, selectedDate);
        }
    }
}
