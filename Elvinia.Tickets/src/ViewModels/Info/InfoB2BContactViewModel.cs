/*
 * Configures the shared web-page view model for the B2B contact page, setting its target URL and
 * localized title once, at construction.
 */
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.Services.DeepLinks;

namespace Elvinia.Tickets.ViewModels.Info
{
  public class InfoB2BContactViewModel : InfoWebPageViewModel
  {
    public InfoB2BContactViewModel(DeepLinkService deepLinkService, ILocalizationService localizationService, IElviniaApiService apiService) : base(deepLinkService, localizationService)
    {
      // The URL is read from the API service when the view model is built.
      var param = new InfoWebPageParameters()
      {
        TargetPageUrl = apiService.B2BContactUrl,
        Title = Resources.StringResources.Info_B2BContact
      };
      ApplyParameters(param);
    }
  }
}
