/*
 * Shows the details page for one event, whose id comes either from a passed Event or from a
 * push-notification details model. The event is fetched by that id through AccountService, and
 * each non-null result is assigned to Event, whose setter rebuilds the description, favorites
 * status and media lists. A child EventMoviesViewModel gets the same id in Init and loads the
 * event's movies alongside the event itself. Favorites tracking is registered when the page is
 * shown and cancelled when it is left. Commands open a movie page, open the image viewer over the
 * gallery, and share the event.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels
{
    public class EventDetailsViewModel : ItemViewModel<Event>
    {
        #region fields
        protected readonly IAccountService AccountService;
        protected readonly IElviniaApiService ApiServcie;
        protected readonly ISharingService SharingService;
        /// <summary>
        /// Favorites status of the current event; a new instance is made each time Event changes.
        /// </summary>
        private ItemFavoritesStatus _favoritesStatus;
        /// <summary>
        /// Set only in Init; used by PerformRequest and handed to Movies.
        /// </summary>
        private string _eventId;

        private Event _event;
        private System.Collections.Generic.List<IMediaItemViewModel> _eventMediaItems;
        /// <summary>
        /// Gallery images alone, without the main image; null when the event has no gallery.
        /// </summary>
        private System.Collections.Generic.List<ImageMediaItemViewModel> _eventGalleryItems;
        #endregion
        #region commands

        #endregion
        #region properties
        public ItemFavoritesStatus FavoritesStatus
        {
            get => _favoritesStatus;
            private set
            {
                // Tracking is refreshed only when SetProperty reports a real change.
                if (SetProperty(ref _favoritesStatus, value))
                {
                    FavoritesTracker.TrackFavoriteStatus(this, value);
                }
            }
        }
        public FavoritesStatusTrackerViewModel FavoritesTracker { get; }
        public EventMoviesViewModel Movies { get; }
        protected Event Event
        {
            get => _event;
            set
            {
                // InitEvent runs only when the value differs, so assigning the same event again
                // rebuilds nothing.
                if (SetProperty(ref _event, value)) InitEvent(value);
            }
        }
        public string Details
        {
            get
            {
                // The long description is preferred; null or empty falls back to the short one,
                // and a missing event yields null.
                if (!string.IsNullOrEmpty(Event?.LongDescription))
                {
                    return Event?.LongDescription;
                }
                return Event?.ShortDescription;
            }
        }
        public System.Collections.Generic.List<IMediaItemViewModel> EventMediaItems
        {
            get => _eventMediaItems;
            set
            {
                if (SetProperty(ref _eventMediaItems, value))
                {
                    // EventMainImageItem is computed from this list, so its binding must be
                    // refreshed too.
                    OnPropertyChanged(nameof(EventMainImageItem));
                }
            }
        }
        public System.Collections.Generic.List<ImageMediaItemViewModel> EventGalleryItems
        {
            get => _eventGalleryItems;
            set => SetProperty(ref _eventGalleryItems, value);
        }
        /// <summary>
        /// InitEvent always puts the main image item first, so this is that item; null before any
        /// event is loaded.
        /// </summary>
        public EventMainImageItemViewModel EventMainImageItem => EventMediaItems?.OfType<EventMainImageItemViewModel>().FirstOrDefault();
        public ICommand OpenMovieCommand { get; }
        public ActionCommand<object> ShareEventCommand { get; }
        public ICommand OpenImageCommand { get; }
        #endregion
        #region ctors

        public EventDetailsViewModel(IAccountService accountService, IElviniaApiService apiService, FavoritesStatusTrackerViewModel favoritesTracker, ISharingService sharingService, IImageViewerService imageViewerService)
        {
            Settings.AutoLoading.CanAutoRefresh = false;
            AccountService = accountService;
            ApiServcie = apiService;
            FavoritesTracker = favoritesTracker;
            SharingService = sharingService;

            ChildrenViewModels.Add(favoritesTracker);

            // Parameters read the current Event's id and title, so the command relies on Event
            // having been loaded.
            OpenMovieCommand = new ActionCommand<MovieDetails>(movieDetails =>
                CoreMethods.PushPageModel<MovieDetailsViewModel>(
                    new MovieDetailsParameters
                    {
                        Movie = new Movie { Id = movieDetails.Id, CorporateFilmId = movieDetails.CorporateFilmId },
                        EventId = Event.EventId,
                        EventTitle = Event.Title
                    }, false, true));


            ShareEventCommand = new ActionCommand<object>((shareButton) => ShareEvent(shareButton));

            // The viewer gets the tapped image's URL plus every gallery URL; gallery items exist
            // only when EventGalleryItems was set, so the list is non-null here.
            OpenImageCommand = new ActionCommand<ImageMediaItemViewModel>((i) => imageViewerService.OpenImageViewer(this, i.Url, EventGalleryItems.Select(j => j.Url).ToArray()));

            // Movies gets this instance as owner so its items can reuse OpenMovieCommand.
            Movies = new EventMoviesViewModel(ApiServcie, this);
            ChildrenViewModels.Add(Movies);
        }
        #endregion
        #region methods
        public override async void Init(object initData)
        {
            // A passed Event supplies the id and is handed to DataStatus as a result; a
            // push-notification model supplies only the id; any other input leaves _eventId
            // unchanged.
            if (initData is Event eventModel)
            {
                _eventId = eventModel.EventId;
                DataStatus.SetResult(eventModel, null);
            }
            else if (initData is PushNotificationDetailsViewModel pushDetailsVM)
            {
                _eventId = pushDetailsVM.Id;
            }

            // The id must reach Movies before Reload, because its LoadData returns early on an
            // empty id.
            Movies.Init(_eventId);
            Movies.Reload();

            base.Init(initData);
        }
        public override async System.Threading.Tasks.Task<Event> PerformRequest(RequestSettings request) => await AccountService.GetEvent(_eventId);
        protected override async System.Threading.Tasks.Task LoadData(TimeSpan minRequestDuration, bool isRefreshForced)
        {
            // The base load is started but not awaited yet, so the movie load is kicked off in
            // parallel and both finish before this method does.
            var baseTask = base.LoadData(minRequestDuration, isRefreshForced);

            Movies.LoadIfEmpty();
            await baseTask;
        }
        protected override void OnNavigatedToView()
        {
            base.OnNavigatedToView();
            // Re-registers the current status, since leaving the page cancelled tracking.
            FavoritesTracker.TrackFavoriteStatus(this, FavoritesStatus);
        }
        protected override void OnNavigatedFromView()
        {
            base.OnNavigatedFromView();
            FavoritesTracker.CancelTrackingFavoriteStatus(this);
        }
        protected override void OnDataChanged()
        {
            base.OnDataChanged();
            // A null result is ignored, so the previously shown event stays.
            if (this.Data != null)
            {
                Event = this.Data;
            }
        }
        private void InitEvent(Event eventModel)
        {
            OnPropertyChanged(nameof(Details));

            FavoritesStatus = new ItemFavoritesStatus(eventModel, AccountService);
            FavoritesTracker.TrackFavoriteStatus(this, FavoritesStatus);

            // The main image always comes first, then the gallery; an event with three gallery
            // images yields a list of four items.
            var eventMediaItems = new System.Collections.Generic.List<IMediaItemViewModel> { new EventMainImageItemViewModel(eventModel) };
            // gallery
            if (eventModel?.Gallery?.Count > 0)
            {
                var galleryItems = eventModel.Gallery.Select(i => new ImageMediaItemViewModel(i) { Command = OpenImageCommand }).ToList();
                eventMediaItems.AddRange(galleryItems);
                // individual collection only for image viewer
                EventGalleryItems = galleryItems;
            }
            else
            {
                // Cleared so a previous event's gallery is not offered to the image viewer.
                EventGalleryItems = null;
            }

            // Assigned last so the EventMainImageItem notification sees the finished list.
            EventMediaItems = eventMediaItems;
        }
        /// <summary>
        /// Runs inside ExecuteActionSafe; the message is built from the title, formatted dates and
        /// id, and the tapped button, passed as the command parameter, anchors the share UI.
        /// </summary>
        private async System.Threading.Tasks.Task ShareEvent(object shareButton) => await ExecuteActionSafe(async () =>
        {
            var shareText = SharingHelper.BuildEventMessage(Event.Title, Event.GetEventFormattedDates(), Event.EventId);
            var options = new SharingOptions
            {
                VisualAnchor = new VisualAnchor(shareButton)
            };
            await SharingService.Share(shareText, options);
        });


        #endregion
    }
}
