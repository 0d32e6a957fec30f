/*
 * RippleButton subclass with no members of its own.
 */
namespace Elvinia.Tickets.Views.Controls
{
    public class FloatingActionButton : RippleButton
    {
    }
}
