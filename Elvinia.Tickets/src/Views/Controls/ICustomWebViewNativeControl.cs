/*
 * Hook for a native web view control, with one member that clears cookies.
 */
namespace Elvinia.Tickets.Views.Controls
{
	public interface ICustomWebViewNativeControl
	{
		void ClearCookies();
	}
}
