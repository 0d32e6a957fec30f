/*
 * Summarises one group of tickets of the same type as a cart line with a name, a unit price and a
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;

namespace Elvinia.Tickets.ViewModels.Bookings
{
    public class ShoppingCartItemViewModel
    {
        public ShoppingCartItemViewModel(IEnumerable<Ticket> ticket)
        {
            // Name and price come from the first ticket, and First throws on an empty sequence.
            // For example, three tickets at 500 cents give a description of 3 x followed by the
            // formatted price.
            var t = ticket.First();
            this.Name = t.TicketType;
            this.Price = t.Price;
            this.Count = ticket.Count();
            var priceFormatted = CurrencyFormatter.Instance.FormatPriceInCents(Price);
            this.PriceDescription = string.Format($"{Count} x {priceFormatted}");
        }

        public string Name { get; private set; }

        public int Price { get; private set; }

        public int Count { get; private set; }

        public string PriceDescription { get; private set; }
    }
}
