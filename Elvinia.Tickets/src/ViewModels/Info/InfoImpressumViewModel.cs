/*
 * Configures the shared web-page view model for the impressum page, using the API service's
 * impressum URL and a localized title.
 */
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.Services.DeepLinks;

namespace Elvinia.Tickets.ViewModels.Info
{
  public class InfoImpressumViewModel : InfoWebPageViewModel
  {
    public InfoImpressumViewModel(DeepLinkService deepLinkService, ILocalizationService localizationService, IElviniaApiService apiService) : base(deepLinkService, localizationService)
    {
      var param = new InfoWebPageParameters()
      {
        TargetPageUrl = apiService.ImpressumInfoUrl,
        Title = Resources.StringResources.Info_Impressum
      };
      // Applied in the constructor, so the values are set before Init can run.
      ApplyParameters(param);
    }
  }
}
