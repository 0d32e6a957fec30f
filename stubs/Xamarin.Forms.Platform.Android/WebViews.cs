// Stand-in for the Android platform of Xamarin.Forms: the native web view behind a Xamarin.Forms WebView, headless.
// When a WebView joins the running app, or its Source changes to an address, the page is loaded as the platform does:
// Navigating is raised (the app may cancel it), the page is fetched over HTTP, and Navigated follows; a redirect is a
// new navigation, as in a browser. The page's text and links are kept for the device to read; following a link
// navigates again.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.StandIn;

namespace Xamarin.Forms.Platform.Android
{
    public class WebPage
    {
        public string Url { get; internal set; }

        /// <summary>The page's text by lines, each link shown as [text].</summary>
        public List<string> Lines { get; } = new List<string>();

        /// <summary>The address of each link, by its text.</summary>
        public Dictionary<string, string> Links { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public static class WebViews
    {
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        private static readonly ConditionalWeakTable<WebView, WebPage> Pages = new ConditionalWeakTable<WebView, WebPage>();
        private static readonly ConditionalWeakTable<WebView, object> Attached = new ConditionalWeakTable<WebView, object>();

        internal static void Track(Application application)
        {
            application.DescendantAdded += (sender, e) =>
            {
                if (e.Element is WebView view && !Attached.TryGetValue(view, out _))
                {
                    Attached.Add(view, null);
                    view.PropertyChanged += (s, args) =>
                    {
                        if (args.PropertyName == WebView.SourceProperty.PropertyName)
                            LoadSource(view);
                    };
                    LoadSource(view);
                }
            };
        }

        public static WebPage PageOf(WebView view) => Pages.TryGetValue(view, out var page) ? page : null;

        /// <summary>Follows the link shown with the text; false if the page has none.</summary>
        public static bool Follow(WebView view, string linkText)
        {
            if (PageOf(view)?.Links.TryGetValue(linkText, out var url) != true)
                return false;
            Navigate(view, url);
            return true;
        }

        private static void LoadSource(WebView view)
        {
            if (view.Source is UrlWebViewSource source && !string.IsNullOrEmpty(source.Url))
                Navigate(view, source.Url);
        }

        public static void Navigate(WebView view, string url)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            ((IWebViewController)view).SendNavigating(navigating);
            if (navigating.Cancel)
                return;

            Task.Run(async () =>
            {
                try
                {
                    using (var response = await Http.GetAsync(url))
                    {
                        var location = response.Headers.Location;
                        var html = await response.Content.ReadAsStringAsync();
                        return ((int)response.StatusCode / 100 == 3 && location != null ? new Uri(new Uri(url), location).AbsoluteUri : null,
                            response.IsSuccessStatusCode ? html : null);
                    }
                }
                catch (Exception)
                {
                    return (null, null);
                }
            }).ContinueWith(loaded => MainThread.Post(() =>
            {
                var (redirect, html) = loaded.Result;
                if (redirect != null)
                {
                    Navigate(view, redirect);
                    return;
                }
                if (html != null)
                    Pages.AddOrUpdate(view, Read(url, html));
                ((IWebViewController)view).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url,
                    html != null ? WebNavigationResult.Success : WebNavigationResult.Failure));
            }));
        }

        private static WebPage Read(string url, string html)
        {
            var page = new WebPage { Url = url };
            html = Regex.Replace(html, @"<head>.*?</head>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", m =>
            {
                var text = WebUtility.HtmlDecode(Regex.Replace(m.Groups[2].Value, "<[^>]+>", string.Empty)).Trim();
                page.Links[text] = new Uri(new Uri(url), WebUtility.HtmlDecode(m.Groups[1].Value)).AbsoluteUri;
                return "[" + text + "]";
            }, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<br\s*/?>|</(p|h\d|div|tr|li)>", "\n", RegexOptions.IgnoreCase);
            page.Lines.AddRange(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", " ")).Split('\n')
                .Select(line => Regex.Replace(line, @"\s+", " ").Trim()).Where(line => line.Length > 0));
            return page;
        }
    }
}
