/*
 * Describes each ticket in an order, with its pricing details and the seats it covers, all read
 * from JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class TicketDetails
    {
        [JsonProperty("ticketTypeCode")]
        public string TicketTypeCode { get; set; }

        /// <summary>
        /// Price in whole cents; TicketGroup turns it into text through a formatter that the caller
        /// supplies.
        /// </summary>
        [JsonProperty("finalPriceInCents")]
        public int FinalPriceInCents { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("isChildOnlyTicket")]
        public bool IsChildOnlyTicket { get; set; }
    }

    public class OrderTicket
    {
        [JsonProperty("loyaltyTicket")]
        public bool LoyaltyTicket { get; set; }

        [JsonProperty("ticketDetails")] 
        public TicketDetails TicketDetails { get; set; }

        /// <summary>
        /// The seat positions held by this ticket entry, as a list.
        /// </summary>
        [JsonProperty("seats")] 
        public List<SeatPosition> Seats { get; set; }
    }
}
