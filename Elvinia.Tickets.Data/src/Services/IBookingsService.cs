/*
 * Async contract for the user's bookings: fetch them with a cache mode, look one up by order, add
 * or replace, cancel reservations, load a wallet pass, and clear.
 */
using AppleWallet;
using Elvinia.Tickets.Data.Models;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Services.Primitives;

namespace Elvinia.Tickets.Data.Services
{
    public interface IBookingsService
    {
        /// <summary>
        /// Priority defaults to UserInitiated when callers omit it.
        /// </summary>
        Task<ObservableCollection<Booking>> FetchBookings(CacheFetchingMode fetchingMode, RequestPriority priority = RequestPriority.UserInitiated);
        
        Task<Booking> GetBookingForOrder(string orderId, bool storeToCache);

        Task AddOrReplaceBooking(Booking booking);

        Task CancelReservation(Booking booking);

        Task<PKPassWrapper> LoadWalletPackage(Booking booking);

        Task Clear();
    }
}
