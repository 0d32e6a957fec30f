/*
 * Shows a cinema's price list as an info web page, reusing the info web page view model and
 * supplying only the title and target address.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.Services.DeepLinks;
using Elvinia.Tickets.ViewModels.Info;
using FreshMvvm;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Elvinia.Tickets.ViewModels.CinemaDetails
{
    public class PricelistViewModel : InfoWebPageViewModel
    {
        protected readonly IElviniaApiService ApiService;

        public PricelistViewModel(DeepLinkService deepLinkService, ILocalizationService localizationService, IElviniaApiService apiService)
            : base(deepLinkService, localizationService)
        {
            this.ApiService = apiService;
        }


        public override void Init(object initData)
        {
            // initData is taken as the cinema id. A non-string value becomes null and is still
            // passed to GetPricelistUrl.
            var cinemaId = initData as string;
            var parameters = new InfoWebPageParameters
            {
                Title = StringResources.CinemaDetails_Pricelist,
                TargetPageUrl = this.ApiService.GetPricelistUrl(cinemaId)
            };

            // ApplyParameters hands the title and the price list address to the inherited web page
            // logic.
            this.ApplyParameters(parameters);


        }





    }
}
