/*
 * Trailer item with extra display fields. The constructor sets only what the base trailer item
 * sets, so PosterUrl, MovieTitle, Duration and Genres stay null until assigned.
 */
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class MovieMainTrailerItemViewModel : MovieTrailerItemViewModel
    {
        #region Properties

        public string PosterUrl { get; set; }

        public string MovieTitle { get; set; }

        public string Duration { get; set; }

        public string Genres { get; set; }

        #endregion

        #region Constructor

        public MovieMainTrailerItemViewModel(MovieTrailer trailer) : base(trailer)
        {

        }

        #endregion
    }
}
