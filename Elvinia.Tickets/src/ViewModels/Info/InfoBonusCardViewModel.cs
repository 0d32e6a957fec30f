/*
 * Configures the shared web-page view model for the bonus card info page, taking the URL from the
 * API service and a localized title.
 */
using Elvinia.Tickets.Data;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.Services.DeepLinks;

namespace Elvinia.Tickets.ViewModels.Info
{
  public class InfoBonusCardViewModel : InfoWebPageViewModel
  {
    public InfoBonusCardViewModel(DeepLinkService deepLinkService, ILocalizationService localizationService, IElviniaApiService apiService) : base(deepLinkService, localizationService)
    {
      var param = new InfoWebPageParameters()
      {
        TargetPageUrl = apiService.BonusCardInfoUrl,
        Title = Resources.StringResources.Info_BonusCard
      };
      // Hands the parameters to the base class inside the constructor, not in Init.
      ApplyParameters(param);
    }
  }
}
