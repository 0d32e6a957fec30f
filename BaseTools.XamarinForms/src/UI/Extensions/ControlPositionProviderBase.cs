using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Extensions
{
    /// <summary>
    /// Platform service that tells where an element is drawn; each platform registers its own.
    /// </summary>
    public abstract class ControlPositionProviderBase
    {
        public abstract Point? TryDetermineRelativePosition(VisualElement element, VisualElement relativeView);

        public abstract Point? TryDetermineScreenPosition(VisualElement element);

        protected static Point SubtractPoints(Point a, Point b)
        {
            return new Point(a.X - b.X, a.Y - b.Y);
        }
    }
}
