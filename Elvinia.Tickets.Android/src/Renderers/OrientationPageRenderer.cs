/*
 * Reports device orientation changes to an OrientationPage. The orientation at element attach is
 * stored. Each configuration change that really switches orientation calls the page's handler with
 * the mapped value and then becomes the new stored orientation.
 */
using Android.Content;
using Android.Content.Res;
using Elvinia.Tickets.Views.Common;
using Xamarin.Forms.Platform.Android;

namespace Elvinia.Tickets.Renderers
{
    [Android.Runtime.Preserve(AllMembers = true)] // Make Linker not strip/hide renderer
    public class OrientationPageRenderer : PageRenderer
    {
        private Orientation _currentOrientation;

        public OrientationPageRenderer(Context context)
            : base(context)
        { }

        private OrientationPage OrientationPage
            => Element as OrientationPage;

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Page> e)
        {
            base.OnElementChanged(e);

            _currentOrientation = Resources.Configuration.Orientation;
        }

        protected override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            var newOrientation = newConfig.Orientation;
            // Configuration changes that keep the same orientation, such as a locale change, are
            // ignored here.
            if (newOrientation == _currentOrientation)
                return;

            // Any orientation other than landscape, including square or undefined, is reported as
            // portrait. Nothing is sent if the page is not an OrientationPage.
            OrientationPage?.OnOrientationChanged(newOrientation == Android.Content.Res.Orientation.Landscape
                                                      ? Models.Orientation.Landscape
                                                      : Models.Orientation.Portrait);

            _currentOrientation = newOrientation;
        }
    }
}
