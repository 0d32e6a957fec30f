/*
 * Explicit values put Unknown at -1, so the default zero means Success.
 */
namespace Elvinia.Tickets.Data.Models
{
    public enum PaymentStatus
    {
        Unknown = -1,
        Success = 0,
        Fail = 1,
        Processed = 2
    }
}
