/*
 * Opens an image viewer as a modal page, passing it the starting URL and the set of image URLs to
 * browse.
 */
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.ViewModels.Common;
using FreshMvvm;
using Xamarin.Forms;

namespace Elvinia.Tickets.Services
{
    public class ImageViewerService : IImageViewerService
    {
        public void OpenImageViewer(ViewModelBase viewModel, string openUrl = null, params string[] allUrls)
        {
            // With no list given, the viewer receives a one-item list holding only openUrl.
            if (allUrls == null || allUrls.Length == 0)
            {
                allUrls = new[] { openUrl };
            }
            
            var page = FreshPageModelResolver.ResolvePageModel<ImageViewerViewModel>(new ImageViewerParameters(openUrl, allUrls));
            // The push is not awaited, so the method returns before the modal page is shown.
            Application.Current.NavigationProxy.PushModalAsync(page);
        }
    }
}
