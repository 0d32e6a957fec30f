using System.Threading.Tasks;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels
{
    /// <summary>
    /// Web page of the Apple sign-in requested by IAppleSignInService. The page reports the
    /// callback address, which goes back to the service; leaving early hands it no address.
    /// </summary>
    public class AppleSignInViewModel : ViewModelBase
    {
        private readonly IAppleSignInService AppleSignInService;

        private string _appleSignInPageUrl;
        private bool _isLoading;
        private bool _isCompleted;

        public AppleSignInViewModel(IAppleSignInService appleSignInService)
        {
            AppleSignInService = appleSignInService;

            WebViewLoadingErrorCommand = new ActionCommand<WebNavigationResult>(OnLoadingError);
        }

        public ActionCommand<WebNavigationResult> WebViewLoadingErrorCommand { get; }

        public string AppleSignInPageUrl
        {
            get => _appleSignInPageUrl;
            private set => SetProperty(ref _appleSignInPageUrl, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            AppleSignInPageUrl = (string)initData;
        }

        public void SignInComplete(string url)
        {
            Complete(url);
        }

        public override void GoBack(bool isModal = false)
        {
            Complete(null);
        }

        private async Task OnLoadingError(WebNavigationResult result)
        {
            await ShowAlert(StringResources.Common_NetworkError, StringResources.AppleSignIn_FailedTitle);
            Complete(null);
        }

        /// <summary>
        /// The service gets exactly one callback address, null when the sign-in was left.
        /// </summary>
        private void Complete(string url)
        {
            if (_isCompleted)
            {
                return;
            }

            _isCompleted = true;
            AppleSignInService.Callback(url);
            CoreMethods.PopPageModel();
        }
    }
}
