/*
 * Data carried into checkout: the session, row, seat range and count, ticket groups, total price
 * and bonus card use. SeatsCount is set separately, not derived from the groups.
 */
using System.Collections.Generic;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Data.Models.Parameters
{
    public class CheckoutParameters
    {
        public SessionDetails SessionDetails { get; set; }

        public string RowName { get; set; }

        public string SeatsRange { get; set; }

        public int SeatsCount { get; set; }

        public List<TicketGroup> TicketGroupsCollection { get; set; }

        public int TotalPrice { get; set; }

        public bool IsBonusCardUsed { get; set; }
    }
}
