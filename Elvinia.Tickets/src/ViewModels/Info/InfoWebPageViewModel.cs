using System;
using System.Collections.Generic;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.Services.DeepLinks;
using Elvinia.Tickets.ViewModels.Common;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels.Info
{
  /// <summary>
  /// A titled web page. Navigations stay in the web view until the first page has loaded; after
  /// that the page hands them to deep links or the browser.
  /// </summary>
  public class InfoWebPageViewModel : ViewModelBase
  {
    protected readonly DeepLinkService DeepLinkService;
    protected readonly ILocalizationService LocalizationService;

    private WebViewSource _source;
    private bool _isLoading;
    private bool _isReadyForUserInput;

    public InfoWebPageViewModel(DeepLinkService deepLinkService, ILocalizationService localizationService)
    {
      DeepLinkService = deepLinkService;
      LocalizationService = localizationService;

      Headers = new Dictionary<string, string>();
      var language = LocalizationService.CurrentLanguage?.TwoLetterISOLanguageName;
      if (!string.IsNullOrEmpty(language))
        Headers["Accept-Language"] = language;
    }

    public WebViewSource Source
    {
      get => _source;
      private set => SetProperty(ref _source, value);
    }

    public IDictionary<string, string> Headers { get; }

    public bool IsLoading
    {
      get => _isLoading;
      set
      {
        // The first finished load makes the page ready; it stays ready afterwards.
        if (SetProperty(ref _isLoading, value) && !value)
          IsReadyForUserInput = true;
      }
    }

    public bool IsReadyForUserInput
    {
      get => _isReadyForUserInput;
      private set => SetProperty(ref _isReadyForUserInput, value);
    }

    public override void Init(object initData)
    {
      if (initData is InfoWebPageParameters parameters)
        ApplyParameters(parameters);

      base.Init(initData);
    }

    protected void ApplyParameters(InfoWebPageParameters parameters)
    {
      PageName = parameters.Title;
      Source = new UrlWebViewSource { Url = parameters.TargetPageUrl };
    }

    public bool TryProcessDeepLink(Uri uri)
    {
      return DeepLinkService.ProcessLink(uri);
    }
  }
}
