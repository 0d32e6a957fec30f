/*
 * Computes element positions on Android by reading each element's native view location in the
 * window and converting it from pixels to density-independent units. A relative position combines
 * the element's window position with the reference view's through SubtractPoints, and a screen
 * position does the same against the application's main page. Either result is null when one of
 * the two elements has no renderer yet.
 */
using Android.App;
using BaseTools.XamarinForms.UI.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace BaseTools.XamarinForms.Platform.UI
{
    public class ControlPositionProvider : ControlPositionProviderBase
    {
        public override Point? TryDetermineRelativePosition(VisualElement element, VisualElement relativeView)
        {
            var globalPosition = TryDetermineGlobalPosition(element);
            var relativeViewGlobalPosition = TryDetermineGlobalPosition(relativeView);

            if (!globalPosition.HasValue || !relativeViewGlobalPosition.HasValue)
                return null;

            return SubtractPoints(globalPosition.Value, relativeViewGlobalPosition.Value);
        }

        public override Point? TryDetermineScreenPosition(VisualElement element)
        {
            var rootPage = Xamarin.Forms.Application.Current.MainPage;
            var globalPosition = TryDetermineGlobalPosition(element);
            var pageGlobalPosition = TryDetermineGlobalPosition(rootPage);

            if (!globalPosition.HasValue || !pageGlobalPosition.HasValue)
                return null;

            return SubtractPoints(globalPosition.Value, pageGlobalPosition.Value);
        }

        static Point? TryDetermineGlobalPosition(VisualElement element)
        {
            IVisualElementRenderer visual = Xamarin.Forms.Platform.Android.Platform.GetRenderer(element);
            if (visual == null)
                return null;

            // GetLocationInWindow fills the two-element array with x and y in pixels. FromPixels
            // divides by screen density, so 300 px at density 2 becomes 150.
            int[] positionArray = new int[2];
            visual.View.GetLocationInWindow(positionArray);

            var context = Android.App.Application.Context;
            double x = context.FromPixels(positionArray[0]);
            double y = context.FromPixels(positionArray[1]);

            return new Point(x, y);
        }
    }
}
