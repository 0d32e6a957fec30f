/*
 * Supplies contact details for the feedback screen. The contact base class gets a default
 * ContactInfo built from localized strings, and PerformRequest loads the current one from the API.
 */
using System;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Resources;

namespace Elvinia.Tickets.ViewModels.Info
{
  public class InfoFeedbackViewModel : ContactViewModelBase
  {
    private readonly IElviniaApiService ApiService;
    public InfoFeedbackViewModel(IElviniaApiService apiService) : base()
    {
      ApiService = apiService;
      DataStatus.DefaultValue = new ContactInfo()
      {
        Email = "info@cinema.example",
        EmailSubject = StringResources.InfoFeedback_FeedbackEmailSubject,
        Title = StringResources.InfoFeedback_Improve,
        Text = StringResources.InfoFeedback_Feedback
      };
    }

    /// <summary>
    /// The request settings are ignored, and every call asks the API for feedback info.
    /// </summary>
    public override async Task<ContactInfo> PerformRequest(RequestSettings request)
    {
      return await ApiService.FetchFeedbackInfo();
    }
  }
}
