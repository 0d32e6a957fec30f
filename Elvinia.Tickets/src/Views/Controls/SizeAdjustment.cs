/*
 * Which dimension to adjust: none, width or height. None is zero, so it is the default.
 */
namespace Elvinia.Tickets.Views.Controls
{
	public enum SizeAdjustment
	{
		None,
		Width,
		Height
	}
}
