/*
 * Lists failure modes to simulate; SimulatorDisabled comes first, so it is the enum's default
 * value, 0.
 */
namespace Elvinia.Tickets.Data.Services
{
    public enum SimulationMode
    {
        SimulatorDisabled,
        SimulateNoInternetAccess,
        SimulateUnknownError,
        SimulateExceptionWhileExecuting,
        SimulateEmptyData,
    }
}
