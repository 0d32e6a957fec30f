/*
 * A list of booking view models tagged with the name of the cinema they were grouped under.
 */
using System.Collections.Generic;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.ViewModels.Bookings
{
    public class BookingGroup : List<BookingViewModel>
    {
        public BookingGroup(IEnumerable<BookingViewModel> collection, string cinemaName) : base(collection)
        {
            CinemaName = cinemaName;
        }

        public string CinemaName { get; }
    }
}
