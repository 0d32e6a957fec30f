/*
 * Wraps one booking for display and builds its ticket-count text from static pluralizers, which
 * InitTicketsCountMessages must create before TicketsCountText is read.
 */
using System.Globalization;
using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;

namespace Elvinia.Tickets.ViewModels.Bookings
{
    public class BookingViewModel : ObservableObject
    {
        private static CultureInfo _localization;

        private static Pluralizator _ticketsCountTextProvider;
        private static Pluralizator _ticketsReservedTextProvider;

        public BookingViewModel(Booking booking)
        {
            Model = booking;
        }

        public Booking Model { get; private set; }


        /// <summary>
        /// Paid bookings use the bought-tickets wording and others the reserved wording, pluralized
        /// by the booking's ticket count for the current UI culture.
        /// </summary>
        public string TicketsCountText => (Model.IsPaid ? _ticketsCountTextProvider : _ticketsReservedTextProvider)
            .CreateStringFromValue(Model.Tickets.Count, CultureInfo.CurrentUICulture);


        internal static void InitTicketsCountMessages()
        {
            var localization = CultureInfo.CurrentUICulture;
            // The pluralizers are rebuilt only when the current UI culture differs by reference
            // from the one last used, so repeated calls with the same culture keep the cached
            // texts.
            if (ReferenceEquals(_localization, localization))
            {
                return;
            }

            _ticketsCountTextProvider = new Pluralizator(Resources.StringResources.MyTickets_TicketsBoughtCountSingluar, Resources.StringResources.MyTickets_TicketsBoughtCountPlural);
            _ticketsReservedTextProvider = new Pluralizator(Resources.StringResources.MyTickets_TicketsReservedCountSingluar, Resources.StringResources.MyTickets_TicketsReservedCountPlural);
            _localization = localization;
        }
    }
}
