/*
 * Navigation data for cinema details: the cinema or just its id, plus an optional movie and date.
 */
namespace Elvinia.Tickets.Data.Models.Parameters
{
    public class CinemaDetailsParameters
    {
        public string CinemaId { get; set; }

        public FavoriteCinema Cinema
        {
            get => _cinema;
            // Setting Cinema copies its Id into CinemaId; setting null leaves the old CinemaId,
            // and setting CinemaId later doesn't change Cinema.
            set
            {
                _cinema = value;

                if (_cinema != null)
                {
                    CinemaId = _cinema.Id;
                }
            }
        }

        public string MovieId { get; set; }

        public System.DateTime? SelectedDate { get; set; }

        private FavoriteCinema _cinema;
    }
}
