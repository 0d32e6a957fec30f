/*
 * Visual styles for the Apple sign-in button; Black is zero, so it is the default.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
	public enum AppleSignInButtonStyle
	{
		Black,
		White,
		WhiteOutline
	}
}
