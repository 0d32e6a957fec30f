/*
 * Data for a movie details screen: the movie, the search filters in effect, TopCinemaId, a
 * selected date and an event id and title.
 */
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Data.Models.Parameters
{
    public class MovieDetailsParameters
    {
        public Movie Movie { get; set; }

        public SearchMovieParameters AdvancedSearchFilters { get; set; }

        public string TopCinemaId { get; set; }

        public System.DateTime? SelectedDate { get; set; }

        public string EventId { get; set; }

        public string EventTitle { get; set; }
    }
}
