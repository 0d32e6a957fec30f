/*
 * Supplies contact details for the help and support screen, with a localized default ContactInfo
 * and an API fetch in PerformRequest.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Resources;
using System.Threading.Tasks;

namespace Elvinia.Tickets.ViewModels.Info
{
  public class InfoHelpViewModel : ContactViewModelBase
  {
    private readonly IElviniaApiService ApiService;
    public InfoHelpViewModel(IElviniaApiService apiService) : base()
    {
      ApiService = apiService;
      // Subject, title and text are localized resource strings.
      DataStatus.DefaultValue = new ContactInfo()
      {
        Email = "info@cinema.example",
        EmailSubject = StringResources.InfoHelp_ContactUsEmailSubject,
        Title = StringResources.InfoHelp_Support,
        Text = StringResources.InfoHelp_ContactUs
      };
    }

    /// <summary>
    /// Ignores the request settings and returns whatever the contact-and-help endpoint gives.
    /// </summary>
    public override async Task<ContactInfo> PerformRequest(RequestSettings request)
    {
      return await ApiService.FetchContactAndHelpInfo();
    }
  }
}
