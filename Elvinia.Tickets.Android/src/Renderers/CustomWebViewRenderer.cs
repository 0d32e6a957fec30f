/*
 * Renders CustomWebView on Android. It registers itself with the shared control as its
 * ICustomWebViewNativeControl, so shared code can clear cookies, and it supplies a CustomWebClient
 * built around this renderer.
 */
using Android.OS;
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Elvinia.Tickets.Views.Controls;
using Elvinia.Tickets.Models;
using Java.Lang;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(Elvinia.Tickets.Renderers.CustomWebViewRenderer))]
namespace Elvinia.Tickets.Renderers
{
    public class CustomWebViewRenderer : WebViewRenderer, ICustomWebViewNativeControl
    {
        public CustomWebViewRenderer(Android.Content.Context context)
            : base(context)
        {
        }

        public void ClearCookies()
        {
            // From API 22 (LollipopMr1) on, CookieManager removes the cookies and Flush persists
            // the change. Older versions wrap the removal in a CookieSyncManager that is started
            // before and synced after.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.LollipopMr1)
            {
                CookieManager.Instance.RemoveAllCookies(null);
                CookieManager.Instance.Flush();
            }
            else
            {
                var csm = CookieSyncManager.CreateInstance(Context);
                csm.StartSync();
                var cm = CookieManager.Instance;
                cm.RemoveAllCookie();
                cm.RemoveSessionCookie();
                csm.StopSync();
                csm.Sync();
            }
        }

        protected override WebViewClient GetWebViewClient()
        {
            // The client gets this renderer, which lets it call back into it.
            return new CustomWebClient(this);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
           (Element as CustomWebView)?.ApplyNativeControl(null);
           (Element as CustomWebView)?.ApplyNativeControl(this);

            base.OnElementChanged(e);
        }

    }
}
