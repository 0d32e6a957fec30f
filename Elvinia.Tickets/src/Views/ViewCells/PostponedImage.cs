/*
 * Holds an image source aside and copies it to the inherited Source only once postponement is
 * switched off; after that, new sources apply at once. Postponement starts on.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Elvinia.Tickets.Views.Controls;

namespace Elvinia.Tickets.Views.ViewCells
{
    public class PostponedImage : SimpleMoviePoster
    {
        private ImageSource _delayedImageSource;
        public ImageSource PostponedImageSource
        {
            get => _delayedImageSource;
            set
            {
                if (_delayedImageSource != value)
                {
                    _delayedImageSource = value;
                    // While postponed, the value is only stored, so no load starts yet.
                    if (!_isLoadingPostponed)
                    {
                        Source = _delayedImageSource;
                    }
                }
            }
        }

        private bool _isLoadingPostponed = true;
        public bool IsLoadingPostponed
        {
            get => _isLoadingPostponed;
            set
            {
                if (_isLoadingPostponed != value)
                {
                    _isLoadingPostponed = value;
                    // Switching postponement back on leaves the current Source in place; it does
                    // not clear the image.
                    if (!_isLoadingPostponed)
                    {
                        Source = _delayedImageSource;
                    }
                }
            }
        }

        public PostponedImage():base()
        {
        }
    }
}
