/*
 * Opens an image viewer from a view model; openUrl and allUrls are optional.
 */
using Elvinia.Tickets.ViewModels.Common;


namespace Elvinia.Tickets.Services
{
	public interface IImageViewerService
	{
		void OpenImageViewer(ViewModelBase viewModel, string openUrl = null, params string[] allUrls);
	}
}
