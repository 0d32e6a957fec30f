/*
 * Lists the user's bookings grouped by cinema, first from cache and then from the service, and
 * opens a booking's detail page when an item is picked. The base collection view model calls
 * PerformRequest with request settings, and the fetched bookings become one BookingGroup per
 * cinema name. Returning from another page with a reload flag resets the list and loads it again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Data.Services.Primitives;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels.Bookings
{
    public class MyTicketsViewModel : CollectionViewModel<BookingGroup>
    {
        private readonly IBookingsService _bookingService;

        public MyTicketsViewModel(IBookingsService bookingService, ISnackbarService snackbarService) : base(snackbarService)
        {
            this._bookingService = bookingService;

            Settings.CanShowRefresingErrorInSnackbar = true;

            Settings.UseCache = true;
            // On first load, cached data is shown first and real data is still requested
            // afterwards.
            Settings.CacheSettings.InitialLoading = new CacheLoadingSettings
            {
                IsPreloadingFromCacheEnabled = true,
                IsRealDataRequested = true
            };


            // The pluralizer texts must exist before any BookingViewModel's TicketsCountText is
            // read.
            BookingViewModel.InitTicketsCountMessages();
            
            DataStatus.EmptyPlacehodler.Message = Resources.StringResources.MyTickets_NoTickets;
            DataStatus.EmptyPlacehodler.Icon = "ic_no_tickets.png";

            OpenItemCommand = new ActionCommand<BookingViewModel>(OpenItemAsync);
        }

        public override async void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            if (returnedData is ReverseInitNavigationParameters parameters && parameters.NeedReloadData)
            {
                this.Reset();
        
                // Cache preloading is turned off for this reload so cached bookings are not shown
                // first, then turned back on for later updates.
                Settings.CacheSettings.Updating.IsPreloadingFromCacheEnabled = false;
                await LoadData();
                Settings.CacheSettings.Updating.IsPreloadingFromCacheEnabled = true;
            }
        }

        public override async Task<ICollection<BookingGroup>> PerformRequest(CollectionRequestSettings request)
        {
      
            var bookings = await this._bookingService.FetchBookings(request.CacheMode);
            // Groups follow the order in which each cinema name first appears in the fetched
            // bookings, and items keep their fetched order inside a group.
            var groupedBookings = bookings.GroupBy(it => it.CinemaName).Select(it => new BookingGroup(it.Select(b => new BookingViewModel(b)),
                it.Key));
            return groupedBookings.ToList();
        }

        protected async Task OpenItemAsync(BookingViewModel item)
        {
            await this.CoreMethods.PushPageModel<TicketDetailsViewModel>(item.Model);
        }
    }
}
