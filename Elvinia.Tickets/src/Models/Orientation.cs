/*
 * Screen orientations; Undefined is zero, so it is the default value.
 */
namespace Elvinia.Tickets.Models {
    public enum Orientation {
        Undefined,
        Portrait,
        Landscape,
    }
}
