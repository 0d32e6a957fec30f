/*
 * Renders the SVG named by Source into a Skia canvas and can keep one requested side in proportion
 * to the SVG. A change to Source or SizeAdjustment resizes and then repaints, while a change to
 * WidthRequest or HeightRequest only resizes. Both paths load the SVG through LoadSvg, which
 * yields null for an empty Source or when resources cannot yet be read, and in that case they do
 * nothing further.
 */
using Elvinia.Tickets.Views.Helpers;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// Draws the SVG whose resource id (or preloaded image key) is Source, scaled to fit; with
    /// SizeAdjustment Width (Height) the width (height) follows the other side at the SVG's aspect.
    /// </summary>
    public class SvgImage : SKCanvasView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(SvgImage), null,
            propertyChanged: (b, o, n) => ((SvgImage)b).OnSourceChanged());

        /// <summary>
        /// SizeAdjustment shares Source's change handler, so switching the mode recomputes the
        /// requested size at once.
        /// </summary>
        public static readonly BindableProperty SizeAdjustmentProperty = BindableProperty.Create(nameof(SizeAdjustment), typeof(SizeAdjustment), typeof(SvgImage), SizeAdjustment.None,
            propertyChanged: (b, o, n) => ((SvgImage)b).OnSourceChanged());

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public SizeAdjustment SizeAdjustment
        {
            get => (SizeAdjustment)GetValue(SizeAdjustmentProperty);
            set => SetValue(SizeAdjustmentProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Setting WidthRequest or HeightRequest inside AdjustSize comes back through here, and
            // that second pass derives the same value from the unchanged side.
            if (propertyName == WidthRequestProperty.PropertyName || propertyName == HeightRequestProperty.PropertyName)
                AdjustSize();
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);
            var canvas = e.Surface.Canvas;
            canvas.Clear();
            var picture = LoadSvg()?.Picture;
            if (picture == null || picture.CullRect.Width <= 0 || picture.CullRect.Height <= 0)
                return;
            // The picture is scaled to fit inside the surface and then centred. A 200x100 pixel
            // surface and a 50x50 picture give scale min(4, 2) = 2, so the 100x100 result is
            // shifted by (50, 0).
            var scale = System.Math.Min(e.Info.Width / picture.CullRect.Width, e.Info.Height / picture.CullRect.Height);
            canvas.Translate((e.Info.Width - picture.CullRect.Width * scale) / 2, (e.Info.Height - picture.CullRect.Height * scale) / 2);
            canvas.Scale(scale);
            canvas.DrawPicture(picture);
        }

        private SkiaSharp.Extended.Svg.SKSvg LoadSvg()
        {
            try
            {
                return string.IsNullOrEmpty(Source) ? null : SKResourcesCache.Instance.LoadSvgImage(Source);
            }
            catch (System.InvalidOperationException)
            {
                // No application yet to load resources from.
                return null;
            }
        }

        private void OnSourceChanged()
        {
            AdjustSize();
            InvalidateSurface();
        }

        private void AdjustSize()
        {
            var size = LoadSvg()?.CanvasSize ?? SKSize.Empty;
            // A missing SVG or a canvas size of zero or less leaves the requests untouched, which
            // also keeps the divisions below away from zero.
            if (size.Width <= 0 || size.Height <= 0)
                return;
            // Only the side named by SizeAdjustment is written, and only from a positive other
            // side. With HeightRequest 40 and a 30x20 SVG, Width mode sets WidthRequest to 60.
            if (SizeAdjustment == SizeAdjustment.Width && HeightRequest > 0)
                WidthRequest = HeightRequest * size.Width / size.Height;
            else if (SizeAdjustment == SizeAdjustment.Height && WidthRequest > 0)
                HeightRequest = WidthRequest * size.Height / size.Width;
        }
    }
}
