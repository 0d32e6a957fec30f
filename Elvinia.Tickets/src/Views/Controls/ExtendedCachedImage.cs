/*
 * Reloads an image when its source changes, or when the view grows noticeably past the size it
 * last loaded at, so downsampling follows the current size. Both paths go through
 * OnImageSourceChanged. That method records the rendering size and reassigns Source.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    public class ExtendedCachedImage : CachedImage
    {
        private Size _renderingSize;

        public ExtendedCachedImage()
        {
            SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            if (!DownsampleToViewSize)
            {
                return;
            }

            var size = new Size(Width, Height);

            if (size.Height <= 0 || size.Width <= 0)
            {
                return;
            }

            // Skips the reload when the last rendering size is at least 90% of the new size in
            // both dimensions. With 100x100 recorded, a 105x105 view is skipped (100 ≥ 94.5), but
            // a 120x120 view reloads (100 < 108).
            if (_renderingSize.Height >= size.Height * 0.9 && _renderingSize.Width >= size.Width * 0.9)
            {
                return;
            }

            OnImageSourceChanged();
        }

        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create("ImageSource", typeof(ImageSource), typeof(ExtendedCachedImage), null, BindingMode.OneWay, null,
            (control, oldSource, newSource) =>
            {
                var extendedCachedImage = (ExtendedCachedImage)control;

                extendedCachedImage.Source = null;
                extendedCachedImage.OnImageSourceChanged();
            });

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        private void OnImageSourceChanged()
        {
            var tempImageSource = ImageSource;

            // The size is recorded before the zero check. A load skipped at zero size is then
            // retried on the next positive SizeChanged.
            _renderingSize = new Size(Width, Height);

            if (DownsampleToViewSize)
            {
                if (_renderingSize.Height <= 0 || _renderingSize.Width <= 0)
                {
                    return;
                }
            }

            // Clearing Source first makes reassigning an equal source still count as a change.
            Source = null;

            Source = tempImageSource;
        }
    }
}
