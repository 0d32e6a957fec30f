/*
 * Extends RippleButtonRenderer to show an image as a compound drawable that changes with the
 * button's state. On each element change, and on each change to one of the three image sources,
 * UpdateBitmap loads the normal, pressed and disabled bitmaps in turn and builds a
 * StateListDrawable from them. It places that drawable on the side given by ContentLayout,
 * disposes the bitmaps and reports a native size change. If the normal bitmap cannot be loaded but
 * its source is a file, a drawable resource with that name is used instead. _isDisposed stops work
 * that finishes after disposal.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Elvinia.Tickets.Renderers;
using Elvinia.Tickets.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

[assembly: ExportRenderer(typeof(RippleImageButton), typeof(RippleImageButtonRenderer))]
namespace Elvinia.Tickets.Renderers
{
    [Preserve(AllMembers = true)]
    public class RippleImageButtonRenderer : RippleButtonRenderer
    {
        /// <summary>
        /// Set by Dispose and checked once the image loads have finished.
        /// </summary>
        private bool _isDisposed;

        public RippleImageButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            // Runs after the base, so Control already exists when the images are applied.
            UpdateBitmap();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == RippleImageButton.SourceProperty.PropertyName ||
                    e.PropertyName == RippleImageButton.PressedSourceProperty.PropertyName ||
                    e.PropertyName == RippleImageButton.DisabledSourceProperty.PropertyName)
            {
                UpdateBitmap();
            }
        }

        /// <summary>
        /// Declared async void, so callers do not wait for it. The three loads run one after
        /// another, and the renderer can be disposed while they are in progress.
        /// </summary>
        private async void UpdateBitmap()
        {
            var rippleImageButton = Element as RippleImageButton;

            // get the bitmaps
            var bitmap = await GetBitmap(rippleImageButton?.Source);
            var pressedBitmap = await GetBitmap(rippleImageButton?.PressedSource);
            var disabledBitmap = await GetBitmap(rippleImageButton?.DisabledSource);

            // HACK: sometimes this is disposed while we are still loading
            if (_isDisposed || Control == null)
                return;

            if (bitmap == null) 
            {
                // When there is no normal bitmap, a file source is looked up as a drawable
                // resource by name. Pressed and disabled images are ignored on this path, and
                // non-file sources leave the current image untouched.
                if (rippleImageButton?.Source is FileImageSource fileImageSource)
                {
                    //material design icons are not bitmaps & different approach is needed
                    var drawable = Context.GetDrawable(ResourceManager.GetDrawableByName(fileImageSource.File));
                    SetImageDrawable(drawable, rippleImageButton.ContentLayout);
                }
            }
            else
            {
                // update the stateslist drawable
                SetImageDrawable(MakeSelector(bitmap, pressedBitmap, disabledBitmap), rippleImageButton?.ContentLayout);
            }

            // get rid of the native bitmaps, they have been copied to the drawables
            bitmap?.Dispose();
            // The drawables built from the bitmaps are already in use, so the bitmaps are released
            // here.
            pressedBitmap?.Dispose();
            disabledBitmap?.Dispose();

            ((IVisualElementController)Element).NativeSizeChanged();
            // The element is told its native size may have changed, because the icon affects the
            // button's measured size.
            return;
        }

        private void SetImageDrawable(Drawable image, Xamarin.Forms.Button.ButtonContentLayout layout)
        {
            // Intrinsic bounds are used and the other three sides are set to null, which clears
            // any earlier image. Left, and any unknown position, places the image on the left.
            switch (layout.Position)
            {
                case Xamarin.Forms.Button.ButtonContentLayout.ImagePosition.Top:
                    Control.SetCompoundDrawablesWithIntrinsicBounds(null, image, null, null);
                    break;

                case Xamarin.Forms.Button.ButtonContentLayout.ImagePosition.Bottom:
                    Control.SetCompoundDrawablesWithIntrinsicBounds(null, null, null, image);
                    break;

                case Xamarin.Forms.Button.ButtonContentLayout.ImagePosition.Right:
                    Control.SetCompoundDrawablesWithIntrinsicBounds(null, null, image, null);
                    break;

                case Xamarin.Forms.Button.ButtonContentLayout.ImagePosition.Left:
                default:
                    Control.SetCompoundDrawablesWithIntrinsicBounds(image, null, null, null);
                    break;
            }
        }

        /// <summary>
        /// Each image that is missing just skips its entry. Entries go disabled, then pressed, then
        /// the empty default; since the first match wins, a disabled button shows its disabled
        /// image even while pressed.
        /// </summary>
        private StateListDrawable MakeSelector(Bitmap bitmap, Bitmap pressedBitmap, Bitmap disabledBitmap)
        {
            BitmapDrawable bitmapDrawable = null;
            BitmapDrawable pressedBitmapDrawable = null;
            BitmapDrawable disabledBitmapDrawable = null;

            if (bitmap != null)
            {
                bitmapDrawable = new BitmapDrawable(Context.Resources, bitmap);
            }

            if (pressedBitmap != null)
            {
                pressedBitmapDrawable = new BitmapDrawable(Context.Resources, pressedBitmap);
            }

            if (disabledBitmap != null)
            {
                disabledBitmapDrawable = new BitmapDrawable(Context.Resources, disabledBitmap);
            }

            var stateBitmap = new StateListDrawable();

            if (disabledBitmapDrawable != null)
            {
                stateBitmap.AddState(new int[] { -Android.Resource.Attribute.StateEnabled }, disabledBitmapDrawable);
            }

            if (pressedBitmapDrawable != null)
            {
                stateBitmap.AddState(new int[] { Android.Resource.Attribute.StatePressed }, pressedBitmapDrawable);
            }

            if (bitmapDrawable != null)
            {
                stateBitmap.AddState(new int[] { }, bitmapDrawable);
            }

            return stateBitmap;
        }

        /// <summary>
        /// Returns null for a null source or when loading throws, because the exception is
        /// swallowed. If Element has gone by the time loading finishes, the loaded bitmap is
        /// disposed and null is returned. Being virtual, subclasses can replace how images are
        /// loaded.
        /// </summary>
        protected virtual async Task<Bitmap> GetBitmap(ImageSource imageSource)
        {
            if (imageSource == null)
            {
                return null;
            }

            var handler = new FileImageSourceHandler();
            Bitmap bitmap = null;

            try
            {
                bitmap = await handler.LoadImageAsync(imageSource, Context);
            }
            catch
            {
                //catch not found image as material design icons is not bitmap
            }

            // Check if view is already disposed (i.e. controller is popped while image is loading, which is
            // perfectly fine) and if so: Avoid state loss exception on Android.
            if (Element == null)
            {
                bitmap?.Dispose();
                return null;
            }

            return bitmap;
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls return here, so base disposal runs only once.
            if (_isDisposed) return;

            _isDisposed = true;

            base.Dispose(disposing);
        }
    }
}
