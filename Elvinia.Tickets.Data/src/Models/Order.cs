/*
 * Maps an order and its status from JSON. OrderId is read from the "userSessionId" key, and the
 * total is kept as integer cents.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class Order
    {
        [JsonProperty("userSessionId")] 
        public string OrderId { get; set; }

        [JsonProperty("orderTotalValueInCents")] 
        public int PriceInCents { get; set; }

        [JsonProperty("session")] 
        public Session Session { get; set; }

        [JsonProperty("tickets")] 
        public List<OrderTicket> Tickets { get; set; }

        [JsonProperty("ticketsInfo")]
        public TicketsInfo TicketsInfo { get; set; }
    }

    /// <summary>
    /// Wraps the extended order status returned under "statusExtended".
    /// </summary>
    public class OrderStatusData
    {
        [JsonProperty("statusExtended")] 
        public OrderStatus StatusExtended { get; set; }
    }
}
