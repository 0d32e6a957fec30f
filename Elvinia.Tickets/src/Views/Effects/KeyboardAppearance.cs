/*
 * Keyboard appearance options; Alert is zero, so it is the default.
 */
namespace Elvinia.Tickets.Views.Effects
{
    public enum KeyboardAppearance
    {
        Alert,
        Dark,
        Default,
        Light
    }
}
