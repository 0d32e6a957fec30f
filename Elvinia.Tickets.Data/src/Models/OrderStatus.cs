/*
 * Order states; EnumMember sets the strings a data contract serializer writes and reads, and
 * Waiting is an alias for WaitPaymentProvider, value 2.
 */
using System.Runtime.Serialization;

namespace Elvinia.Tickets.Data.Models
{
    public enum OrderStatus
    {
        Unknown,
        Success,
        [EnumMember(Value = "WAIT_PAYMENT_PROVIDER")]
        WaitPaymentProvider,
        [EnumMember(Value = "WAIT_VISTA")]
        WaitVista,
        [EnumMember(Value = "OUT_OF_TIME")]
        OutOfTime,
        Error,

        Waiting = WaitPaymentProvider,
    }
}
