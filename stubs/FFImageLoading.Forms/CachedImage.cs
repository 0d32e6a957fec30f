// Stand-in for the unserved package FFImageLoading.Forms: an Image with the caching view's settings
// the app sets; the image source itself is shown as by Xamarin.Forms' Image.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty LoadingDelayProperty =
            BindableProperty.Create(nameof(LoadingDelay), typeof(int?), typeof(CachedImage), null);

        /// <summary>
        /// Load the image at the size of the view rather than at its own size.
        /// </summary>
        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        /// <summary>
        /// Milliseconds to wait before loading the source.
        /// </summary>
        public int? LoadingDelay
        {
            get => (int?)GetValue(LoadingDelayProperty);
            set => SetValue(LoadingDelayProperty, value);
        }
    }
}
