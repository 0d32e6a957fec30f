// Stand-in for the unserved package SkiaSharp.Views.Forms: a view that, when invalidated or resized,
// makes a SkiaSharp raster surface of its size and raises PaintSurface to draw on it.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public static readonly BindableProperty EnableTouchEventsProperty =
            BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        private bool _isPainting;

        public SKCanvasView()
        {
            SizeChanged += (sender, e) => InvalidateSurface();
        }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public bool EnableTouchEvents
        {
            get => (bool)GetValue(EnableTouchEventsProperty);
            set => SetValue(EnableTouchEventsProperty, value);
        }

        /// <summary>
        /// Size of the last painted surface.
        /// </summary>
        public SKSize CanvasSize { get; private set; }

        /// <summary>
        /// Paints now on a surface of the laid-out size (or the requested size before layout); a
        /// view with no size is not painted.
        /// </summary>
        public void InvalidateSurface()
        {
            var width = (int)Math.Ceiling(Width > 0 ? Width : WidthRequest);
            var height = (int)Math.Ceiling(Height > 0 ? Height : HeightRequest);
            if (_isPainting || width <= 0 || height <= 0)
                return;

            var info = new SKImageInfo(width, height);
            _isPainting = true;
            try
            {
                using (var surface = SKSurface.Create(info))
                {
                    CanvasSize = new SKSize(width, height);
                    OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                    surface.Canvas.Flush();
                }
            }
            finally
            {
                _isPainting = false;
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }
    }
}
