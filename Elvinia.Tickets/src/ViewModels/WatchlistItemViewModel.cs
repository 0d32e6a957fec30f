/*
 * Wraps a watchlist item for display, computing a comma-joined genre string for movie items and a
 * localized date-range text for movie and event items once, at construction. Genres and DateRange
 * stay null when the entity is missing; DateRange also stays null when no usable date exists.
 * Selection changes are announced through SelectionChanged.
 */
using System;
using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;

namespace Elvinia.Tickets.ViewModels
{
    public class WatchlistItemViewModel : ObservableObject
    {
        private bool _isSelected;
        public event EventHandler SelectionChanged;

        public WatchlistItemViewModel(WatchlistItem item)
        {
            Model = item;
            Id = item.Id;

            //INIT FILM
            if (item is MovieWatchlistItem movieWatchlist && movieWatchlist.Entity != null)
            {
                Genres = movieWatchlist.Entity.Genres.ToCommaString();
                // Movies pass only a start date, so their DateRange can only be the starts-at text
                // or null.
                InitializeDateRange(startDate: movieWatchlist.Entity.StartDate.DateTime);
            }

            //INIT EVENT
            if (item is EventWatchlistItem eventWatchlist && eventWatchlist.Entity != null)
            {
                InitializeDateRange(startDate: eventWatchlist.Entity.StartDate?.DateTime,
                    endDate: eventWatchlist.Entity.EndDate?.DateTime);
            }
        }

        private void InitializeDateRange(DateTime? startDate = null, DateTime? endDate = null)
        {
            // A date equal to default(DateTime) counts as no date, so an unset value never shows
            // as a year-one date.
            if (startDate.HasValue && startDate.Value.Equals(new DateTime()))
                startDate = null;
            if (endDate.HasValue && endDate.Value.Equals(new DateTime()))
                endDate = null;

            if (startDate != null && endDate != null)
            {
                // With both dates present the result is "start - end", each in the current
                // culture's short date format.
                DateRange = startDate.Value.ToShortDateString() + " - " + endDate.Value.ToShortDateString();
            }
            else if (startDate != null)
            {
                DateRange = string.Format(StringResources.Watchlist_StartsAt, startDate.Value.ToShortDateString());
            }
            else if (endDate != null)
            {
                DateRange = string.Format(StringResources.Watchlist_EndsAt, endDate.Value.ToShortDateString());
            }
        }

        public string Id { get; private set; }

        public WatchlistItem Model { get; private set; }

        public string Genres { get; private set; }

        public string DateRange { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (SetProperty(ref _isSelected, value))
                {
                    // Raised only when SetProperty returns true, so assigning the same value again
                    // raises nothing.
                    SelectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
