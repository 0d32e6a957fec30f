/*
 * Intercepts navigations in a web page before they load. New-page navigations to absolute URLs are
 * first offered to the view model as deep links and cancelled if handled. Otherwise, once the view
 * model is ready for input, they are cancelled and the URL is opened in the system browser, with a
 * snackbar if that fails.
 */
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Info;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace Elvinia.Tickets.Views.Info
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoWebPage : ContentPage
    {
        /// <summary>
        /// Direct cast, so a BindingContext of any other type throws on access.
        /// </summary>
        public InfoWebPageViewModel ViewModel => (InfoWebPageViewModel)BindingContext;
        
        public InfoWebPage()
        {
            InitializeComponent();
        }

        private void OnCancellableNavigating(object sender, WebNavigatingEventArgs e)
        {
            // On iOS, a navigation would be cancelled if the navigation was not passed to the WebView during a CancellableNavigationStarted event
            // On Android, navigation occurs without calling this event first so we check if we can launch an external navigation here too

            if (Device.RuntimePlatform != Device.Android)
            {
                return;
            }

            HandleNavigation(e);
        }

        private void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            HandleNavigation(e);
        }

        private void HandleNavigation(WebNavigatingEventArgs e)
        {
            // Back, forward, refresh and similar events pass through to the web view untouched.
            if (e.NavigationEvent != WebNavigationEvent.NewPage)
            {
                return;
            }

            // Relative or malformed URLs are left for the web view to load itself.
            if (!Uri.TryCreate(e.Url, UriKind.Absolute, out var uri))
            {
                return;
            }
            
            // Cancelling stops the web view from also loading a link the app has already handled.
            if (ViewModel.TryProcessDeepLink(uri))
            {
                e.Cancel = true;
                return;
            }

            TryLaunchExternalView(e);
        }

        private void TryLaunchExternalView(WebNavigatingEventArgs e)
        {
            // Until the view model is ready, navigations are neither cancelled nor redirected, so
            // the web view loads them normally.
            if (ViewModel.IsReadyForUserInput)
            {
                e.Cancel = true;

                // The cancel flag must be set synchronously inside the handler, so the browser
                // launch is queued to run afterwards.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        await Browser.OpenAsync(new Uri(e.Url));
                    }
                    catch (Exception)
                    {
                        BaseTools.Core.DI.ServiceFactory.Instance.Resolve<ISnackbarService>().ShowSnackbar(
                            StringResources.WebPage_CannotLaunchUri,
                            App.MainRedColor,
                            true,
                            4500);
                    }
                });
            }
        }

        private void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
        }
    }
}
