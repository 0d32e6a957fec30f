/*
 * Wraps a WebView for an in-app payment page. It watches each navigation and stops the page from
 * loading the success, error or listed external-browser addresses, handing each to a bound command
 * instead. It also reports load failures and ordinary page loads. The navigation handlers are
 * attached only while the control has a parent. OnNavigating decides the outcome and tracks
 * whether the host has changed from the first one seen, and OnNavigated clears IsLoading and
 * reports the result, passing that redirect flag along.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BaseTools.Core.Utility;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    public class PaymentWebView : WebView
    {
        /// <summary>
        /// Starts true and binds two-way, so a bound view model sees it turn false once a page
        /// finishes or a result address is intercepted.
        /// </summary>
        public static readonly BindableProperty IsLoadingProperty = BindableProperty.Create(nameof(IsLoading),
            typeof(bool), typeof(PaymentWebView), defaultBindingMode: BindingMode.TwoWay, defaultValue: true);

        public static readonly BindableProperty LoadingErrorCommandProperty = BindableProperty.Create(
            nameof(LoadingErrorCommand), typeof(ICommand), typeof(PaymentWebView), propertyChanged: null,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty SuccessUrlProperty = BindableProperty.Create(nameof(SuccessUrl),
            typeof(string), typeof(PaymentWebView), propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ErrorUrlProperty = BindableProperty.Create(nameof(ErrorUrl),
            typeof(string), typeof(PaymentWebView), propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty IsRedirectedProperty = BindableProperty.Create(nameof(IsRedirected),
            typeof(bool), typeof(PaymentWebView), false, BindingMode.OneWay);

        /// <summary>
        /// Entries are matched as substrings, so any navigation URL containing one of them is
        /// cancelled and passed to OpenExternalBrowserCommand.
        /// </summary>
        public static readonly BindableProperty ExternalBrowserLinksProperty =
            BindableProperty.Create(nameof(ExternalBrowserLinks), typeof(IList<string>), typeof(PaymentWebView),
                propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty NavigatedCommandProperty = BindableProperty.Create(
            nameof(NavigatedCommand), typeof(ICommand), typeof(PaymentWebView), propertyChanged: null,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty PaymentSuccessCommandProperty = BindableProperty.Create(
            nameof(PaymentSuccessCommand), typeof(ICommand), typeof(PaymentWebView), propertyChanged: null,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty PaymentErrorCommandProperty = BindableProperty.Create(
            nameof(PaymentErrorCommand), typeof(ICommand), typeof(PaymentWebView), propertyChanged: null,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty OpenExternalBrowserCommandProperty = BindableProperty.Create(
            nameof(OpenExternalBrowserCommand), typeof(ICommand), typeof(PaymentWebView), propertyChanged: null,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Host of the first absolute URL navigated to. It is kept for the life of the control, and
        /// every later host is compared against it to set IsRedirected.
        /// </summary>
        private string _initialHost;

        public bool IsLoading
        {
            get => (bool) GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        public ICommand LoadingErrorCommand
        {
            get => (ICommand) GetValue(LoadingErrorCommandProperty);
            set => SetValue(LoadingErrorCommandProperty, value);
        }

        public string SuccessUrl
        {
            get => (string) GetValue(SuccessUrlProperty);
            set => SetValue(SuccessUrlProperty, value);
        }

        public string ErrorUrl
        {
            get => (string) GetValue(ErrorUrlProperty);
            set => SetValue(ErrorUrlProperty, value);
        }

        public bool IsRedirected
        {
            get => (bool) GetValue(IsRedirectedProperty);
            set => SetValue(IsRedirectedProperty, value);
        }

        public IList<string> ExternalBrowserLinks
        {
            get => (IList<string>) GetValue(ExternalBrowserLinksProperty);
            set => SetValue(ExternalBrowserLinksProperty, value);
        }

        public ICommand NavigatedCommand
        {
            get => (ICommand) GetValue(NavigatedCommandProperty);
            set => SetValue(NavigatedCommandProperty, value);
        }

        public ICommand PaymentSuccessCommand
        {
            set => SetValue(PaymentSuccessCommandProperty, value);
            get => (ICommand) GetValue(PaymentSuccessCommandProperty);
        }

        public ICommand PaymentErrorCommand
        {
            get => (ICommand) GetValue(PaymentErrorCommandProperty);
            set => SetValue(PaymentErrorCommandProperty, value);
        }

        public ICommand OpenExternalBrowserCommand
        {
            get => (ICommand) GetValue(OpenExternalBrowserCommandProperty);
            set => SetValue(OpenExternalBrowserCommandProperty, value);
        }

        /// <summary>
        /// Handlers are attached when the control gets a parent and detached when it loses one, so
        /// navigation is only handled while the control sits in a page.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (Parent != null)
            {
                Navigating += OnNavigating;
                Navigated += OnNavigated;
            }
            else
            {
                Navigating -= OnNavigating;
                Navigated -= OnNavigated;
            }
        }

        private void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            var url = e.Url;

            // Relative or unparsable URLs skip the host tracking but are still checked against the
            // result addresses below.
            if (Uri.TryCreate(e.Url, UriKind.Absolute, out var result))
            {
                // IsRedirected is recomputed on every later navigation, so coming back to the
                // initial host sets it to false again.
                if (string.IsNullOrWhiteSpace(_initialHost))
                {
                    _initialHost = result.Host;
                }
                else
                {
                    // Is Redirected if initialHost is not same with new url host.
                    IsRedirected = _initialHost != result.Host;
                }
            }

            // Order matters here. A URL matching both SuccessUrl and ErrorUrl counts as success,
            // and external-browser links are checked only when neither matches.
            if (IsResultUrl(url, SuccessUrl))
            {
                HandleUrl(PaymentSuccessCommand, e);
            }
            else if (IsResultUrl(url, ErrorUrl))
            {
                HandleUrl(PaymentErrorCommand, e);
            }
            else if (ExternalBrowserLinks?.Any(it => url.Contains(it)) == true)
            {
                HandleUrl(OpenExternalBrowserCommand, e);
            }
        }

        private void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            IsLoading = false;

            // Timeouts and failures are reported with their WebNavigationResult. Success and error
            // addresses are excluded from NavigatedCommand because OnNavigating already handed
            // them to their own commands.
            if (e.Result == WebNavigationResult.Timeout || e.Result == WebNavigationResult.Failure)
            {
                LoadingErrorCommand?.InvokeSafe(e.Result);
            }
            else if (!IsResultUrl(e.Url, SuccessUrl) && !IsResultUrl(e.Url, ErrorUrl))
            {
                NavigatedCommand?.InvokeSafe(IsRedirected);
            }
        }

        /// <summary>
        /// Returns false when either address is empty or the current one is not absolute. An
        /// expected address that is relative, or that parses as a file path, is matched as a
        /// substring of the current path. So a SuccessUrl of /payment/success matches a page at
        /// /shop/payment/success?id=5, because AbsolutePath drops the query. An absolute expected
        /// address must match in scheme, host and port, ignoring case, and must be a prefix of the
        /// current absolute URI, so a trailing query or a deeper path still matches.
        /// </summary>
        private static bool IsResultUrl(string url, string resultUrl)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(resultUrl))
            {
                return false;
            }

            if (!Uri.TryCreate(url, UriKind.Absolute, out var current))
            {
                return false;
            }

            // On Unix a path such as "/purchase/payment/success" parses as a file address.
            if (!Uri.TryCreate(resultUrl, UriKind.Absolute, out var expected) || expected.IsFile)
            {
                return current.AbsolutePath.Contains(resultUrl);
            }

            return Uri.Compare(current, expected, UriComponents.SchemeAndServer, UriFormat.Unescaped,
                       StringComparison.OrdinalIgnoreCase) == 0
                   && current.AbsoluteUri.StartsWith(expected.AbsoluteUri, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Passes the navigation URL to the command, then cancels the navigation so the web view
        /// does not load that address. IsLoading is cleared because that page will not load.
        /// </summary>
        private void HandleUrl(ICommand command, WebNavigatingEventArgs navigatingEventArgs)
        {
            command?.InvokeSafe(navigatingEventArgs.Url);

            // Prevent navigate to URL
            navigatingEventArgs.Cancel = true;

            IsLoading = false;
        }
    }
}
