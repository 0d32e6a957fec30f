namespace Elvinia.Tickets.Data.Models
{
    /// <summary>
    /// Broad area an error belongs to. Generic is the default value.
    /// </summary>
    public enum ErrorType
    {
        Generic,
        Payment,
        SeatPlan,
        Auth,

        // Types the server names in errors of the ordering steps
        reservation,
        AllocatedSeating,
        OPERATIONAL,
    }
}
