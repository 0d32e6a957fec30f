/*
 * View models expose a settable flag that marks their data as needing a reload.
 */
namespace Elvinia.Tickets.ViewModels.Common
{
	public interface INeedsReloadViewModel
	{
		bool NeedsReload { get; set; }
	}
}
