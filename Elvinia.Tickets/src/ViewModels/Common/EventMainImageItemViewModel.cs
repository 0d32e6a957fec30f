/*
 * Exposes an event as an image media item: the event's Picture becomes the image Url, while
 * poster, title and preformatted dates are read from the model.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class EventMainImageItemViewModel : ImageMediaItemViewModel
    {
        #region Properties

        public Event Model { get; }

        public string PosterUrl => Model?.Poster;

        public string EventTitle => Model?.Title;

        public string Dates { get; }
        #endregion

        #region Constructor

        /// <summary>
        /// eventModel must not be null, because its Picture is read for the base constructor before
        /// this body runs.
        /// </summary>
        public EventMainImageItemViewModel(Event eventModel) : base(eventModel.Picture)
        {
            Model = eventModel;
            Dates = EventHelper.GetEventFormattedDates(Model);
        }

        #endregion
    }
}
