namespace Elvinia.Tickets.Data.Models
{
    public enum ErrorCode
    {
        Unknown,
        PaymentFlow_SessionRed,
        PaymentFlow_SessionYellow,
        /// <summary>
        /// Value 3 is skipped because SeatPlan_OrderIsExpired is fixed at 4.
        /// </summary>
        SeatPlan_OrderIsExpired = 4,

        // Codes the server names in errors of the ordering steps
        TIME_IS_OVER = SeatPlan_OrderIsExpired,
        alreadyReserved,
        SaleTimeClosed,
    }
}
