/*
 * WebView client that hands navigation decisions to a CustomWebView element. When that element has
 * custom headers, it also loads GET resources itself through OkHttp so those headers are sent. The
 * renderer's ElementChanged event moves the Navigating subscription to the current element, which
 * records the latest event args. The URL-loading overrides build a WebNavigatingEventArgs, pass it
 * to NotifyAboutCancellation and return its Cancel flag. Interception merges the headers, runs a
 * synchronous OkHttp call and picks a MIME type. It returns null, so the WebView loads normally,
 * when the fetch throws or for non-GET requests.
 */
using System;
using System.Collections.Generic;
using Android.Webkit;
using Square.OkHttp3;
using Uri = Android.Net.Uri;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Elvinia.Tickets.Views.Controls;

namespace Elvinia.Tickets.Renderers
{
    public class CustomWebClient : FormsWebViewClient
    {
        private readonly WebViewRenderer _renderer;
        /// <summary>
        /// Overwritten by every Navigating event raised by the element that is currently attached.
        /// </summary>
        private WebNavigatingEventArgs _latestNavigating;

        /// <summary>
        /// Constructor for a managed wrapper around an existing Java object. Here _renderer stays
        /// null, so the null-conditional element lookups below find no CustomWebView.
        /// </summary>
        protected CustomWebClient (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
        {
        }

        public CustomWebClient (WebViewRenderer renderer) : base (renderer)
        {
            _renderer = renderer;

            renderer.ElementChanged += Renderer_ElementChanged;

            if (renderer.Element != null)
            {
                // The renderer may already have an element when the client is created, and
                // ElementChanged will not fire for it.
                renderer.Element.Navigating += NewElement_Navigating;
            }
        }

        private void Renderer_ElementChanged (object sender, ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            if (e.NewElement != null)
            {
                e.NewElement.Navigating += NewElement_Navigating;
            }

            if (e.OldElement != null)
            {
                e.OldElement.Navigating -= NewElement_Navigating;
            }
        }

        private void NewElement_Navigating (object sender, WebNavigatingEventArgs e)
        {
            _latestNavigating = e;
        }

        public override void OnPageStarted (Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted (view, url, favicon);
        }

        [Obsolete]
        public override bool ShouldOverrideUrlLoading (Android.Webkit.WebView view, string url)
        {
            // A new args object is built for each URL. Returning true stops the WebView from
            // loading the page and false lets it load. Cancel stays false when there is no
            // CustomWebView.
            var navigating = new WebNavigatingEventArgs (WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);

            (_renderer?.Element as CustomWebView)?.NotifyAboutCancellation (navigating);

            return navigating.Cancel;
        }

        [Obsolete]
        public override bool ShouldOverrideUrlLoading (Android.Webkit.WebView view, IWebResourceRequest request)
        {
            // A null request or Url gives a null url, which is passed on unchanged.
            string url = request?.Url?.ToString ();

            return ShouldOverrideUrlLoading (view, url);
        }

        [Obsolete]
        public override WebResourceResponse ShouldInterceptRequest (Android.Webkit.WebView view, string url)
        {
            // In this overload the element's headers are sent alone, because there are no WebView
            // request headers to merge with.
            var headers = (_renderer?.Element as CustomWebView)?.Headers;

            if (headers != null && headers.Count > 0)
            {
                return GetWebResponse (url, headers);
            }

            return base.ShouldInterceptRequest (view, url);
        }

        public override WebResourceResponse ShouldInterceptRequest (Android.Webkit.WebView view, IWebResourceRequest request)
        {
            // The request body is not available here, so only GET requests are loaded through OkHttp.
            if (!string.Equals (request.Method, "GET", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var headers = (_renderer?.Element as CustomWebView)?.Headers;

            if (headers != null && headers.Count > 0)
            {
                IDictionary<string, string> requestHeaders = request?.RequestHeaders;

                if (requestHeaders != null)
                {
                    foreach (var header in headers)
                    {
                        // Element headers replace WebView headers of the same name; for example,
                        // an element "Accept" value overrides the one the WebView set.
                        requestHeaders[header.Key] = header.Value;
                    }
                }

                return GetWebResponse (request.Url.ToString(), requestHeaders);
            }

            return base.ShouldInterceptRequest (view, request);
        }

        private WebResourceResponse GetWebResponse (string url, IDictionary<string, string> headers)
        {
            try
            {
                // A new client is made for each request, and Execute blocks until the response
                // arrives.
                var okHttpClient = new OkHttpClient ();
                var requestBuilder = new Request.Builder ().Url (url.Trim ());

                foreach (var header in headers)
                {
                    requestBuilder.AddHeader (header.Key, header.Value);
                }

                var request = requestBuilder.Build ();
                var response = okHttpClient.NewCall (request).Execute ();

                // A MIME type found from the URL extension takes priority; the server's
                // Content-Type is used only when that lookup gives nothing.
                string mimeType = GetMimeType (url);

                if (string.IsNullOrEmpty (mimeType))
                {
                    var mediaType = response?.Body ()?.ContentType ();

                    if (mediaType != null)
                    {
                        string mediaTypeType = mediaType.Type ();
                        string mediaTypeSubtype = mediaType.Subtype ();

                        if (!string.IsNullOrEmpty (mediaTypeType))
                        {
                            // For example, "text/html; charset=ISO-8859-1" gives type "text" and
                            // subtype "html", which becomes "text/html"; the parameters are
                            // dropped.
                            mimeType = string.IsNullOrEmpty (mediaTypeSubtype) ? mediaTypeType : $"{mediaTypeType}/{mediaTypeSubtype}";
                        }
                    }
                }

                // The encoding is always reported as UTF-8. Only the body stream is passed on,
                // without the status code or response headers.
                return new WebResourceResponse (mimeType, "UTF-8", response.Body ().ByteStream ());
            }
            catch
            {
                // Any exception, such as a network error or a malformed URL, yields null, so the
                // WebView loads the resource itself.
                return null;
            }
        }

        private string GetMimeType (string url)
        {
            string mimeType = null;

            // The extension comes from the URL's path; for example, ".../app.js?v=3" gives "js".
            string extension = MimeTypeMap.GetFileExtensionFromUrl (url);

            if (extension != null)
            {
                // These extensions are answered from this table before the platform's MimeTypeMap
                // is consulted.
                switch (extension)
                {
                    case "js":
                        return "text/javascript";
                    case "woff":
                        return "application/font-woff";
                    case "woff2":
                        return "application/font-woff2";
                    case "ttf":
                        return "application/x-font-ttf";
                    case "eot":
                        return "application/vnd.ms-fontobject";
                    case "svg":
                        return "image/svg+xml";
                }

                // This can return null for an unknown extension, and GetWebResponse then falls
                // back to the response's Content-Type.
                mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension (extension);
            }

            return mimeType;
        }
    }
}
