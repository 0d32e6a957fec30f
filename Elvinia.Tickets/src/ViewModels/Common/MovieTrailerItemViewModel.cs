/*
 * Trailer media item: the keyframe URL becomes the image Url and the video URL is kept separately.
 * A null trailer gives null for both and a null Model.
 */
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class MovieTrailerItemViewModel : ImageMediaItemViewModel
    {
        #region Properties

        public MovieTrailer Model { get; set; }

        public string TrailerUrl { get; set; }

        #endregion

        #region Constructor

        public MovieTrailerItemViewModel(MovieTrailer trailer) : base(trailer?.KeyframeUrl)
        {
            Model = trailer;
            TrailerUrl = trailer?.VideoUrl;
        }

        #endregion
    }
}
