/*
 * Summarises a collection of order tickets or tickets as one description and a "count x price"
 * line. Both the description and the price are taken from the first ticket only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elvinia.Tickets.Data.Models
{
    public class TicketGroup
    {
        public string Description { get; }
        public string GroupPrice { get; }

        public TicketGroup(IReadOnlyCollection<OrderTicket> tickets, Func<int, string> priceFormatter)
        {
            var firstTicket = tickets.FirstOrDefault();
            // An empty collection gives price 0 and a null description. Three tickets at 850 cents
            // yield "3 x " followed by priceFormatter(850).
            var price = firstTicket?.TicketDetails?.FinalPriceInCents ?? 0;
            Description = firstTicket?.TicketDetails?.Description;
            GroupPrice = GetFormattedGroupPrice(tickets.Count, priceFormatter(price));
        }

        public TicketGroup(IReadOnlyCollection<Ticket> tickets, Func<int, string> priceFormatter)
        {
            var firstTicket = tickets.FirstOrDefault();
            var price = firstTicket?.Price ?? 0;
            Description = firstTicket?.TicketType;
            GroupPrice = GetFormattedGroupPrice(tickets.Count, priceFormatter(price));
        }

        private static string GetFormattedGroupPrice(int count, string price) => $"{count} x {price}";
    }
}
