/*
 * Configures the shared web-page view model for the developer info page with a URL from the API
 * service and a localized title.
 */
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.Services.DeepLinks;

namespace Elvinia.Tickets.ViewModels.Info
{
  public class InfoDeveloperViewModel : InfoWebPageViewModel
  {
    public InfoDeveloperViewModel(DeepLinkService deepLinkService, ILocalizationService localizationService, IElviniaApiService apiService) : base(deepLinkService, localizationService)
    {
      // Both values are fixed once, when the view model is constructed.
      var param = new InfoWebPageParameters()
      {
        TargetPageUrl = apiService.DeveloperInfoUrl,
        Title = Resources.StringResources.Info_Developer
      };
      ApplyParameters(param);
    }
  }
}
