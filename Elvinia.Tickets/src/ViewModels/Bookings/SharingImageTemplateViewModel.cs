/*
 * Binding context for the sharing image template, holding the booking and its description view
 * model, both set at construction.
 */
using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.ViewModels.Bookings
{
    public class SharingImageTemplateViewModel : ObservableObject
    {
        public SharingImageTemplateViewModel(Booking booking, TicketDescriptionViewModel decsription)
        {
            Booking = booking;
            Description = decsription;
        }

        public Booking Booking { get; set; }

        public TicketDescriptionViewModel Description { get; set; }

    }
}
