/*
 * Renders the shared ImageButton element as a native Android ImageButton with a transparent
 * background that shows a highlight while pressed. OnElementChanged builds the native control once
 * and attaches two shared, stateless listeners that find this renderer through the view's Tag. It
 * then loads the images and the padding, and later property changes re-run only the affected
 * update. UpdateBitmap loads the normal and pressed images asynchronously and combines them into a
 * state list, so the pressed image appears while the button is touched. The _isDisposed flag, set
 * by Dispose, stops a load that finishes after disposal from touching the control.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using BaseTools.XamarinForms.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;
using ImageButton = Android.Widget.ImageButton;

namespace BaseTools.XamarinForms.Platform.UI.Controls
{
    [PreserveAttribute(AllMembers = true)]
    public class ImageButtonRenderer : Xamarin.Forms.Platform.Android.AppCompat.ViewRenderer<BaseTools.XamarinForms.UI.Controls.ImageButton, ImageButton>
    {
        #region Private fields

        /// <summary>
        /// Set once by Dispose. UpdateBitmap checks it after its awaits because the loads can
        /// complete after the renderer has been torn down.
        /// </summary>
        private bool _isDisposed;

        #endregion

        #region Constructors

        public ImageButtonRenderer(Context context)
            : base(context)
        {
        }

        #endregion

        #region Protected methods

        protected override ImageButton CreateNativeControl()
        {
            return new ImageButton(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<BaseTools.XamarinForms.UI.Controls.ImageButton> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // The native control is created only the first time an element arrives. Later
                // element changes reuse the existing button and just refresh its image and
                // padding.
                if (Control == null)
                {
                    var imageButton = CreateNativeControl();

                    // FitCenter together with adjusted view bounds keeps the whole image visible
                    // at its aspect ratio and lets the view's size follow the image.
                    imageButton.SetScaleType(ImageView.ScaleType.FitCenter);
                    imageButton.SetAdjustViewBounds(true);

                    // Fallback highlight is black at alpha 31 of 255, about 12% opacity. It is
                    // kept below API 21, where the theme attribute is not read.
                    Android.Graphics.Color pressedColor = new Android.Graphics.Color(0, 0, 0, 31);

                    // On API 21 and up the highlight comes from the theme's colorControlHighlight,
                    // with gray if the theme does not define it. The typed array must be recycled
                    // after reading.
                    if ((int)Build.VERSION.SdkInt >= 21)
                    {
                        int[] attrs = new int[] { Android.Resource.Attribute.ColorControlHighlight };
                        TypedArray typedArray = Context.Theme.ObtainStyledAttributes(attrs);
                        pressedColor = typedArray.GetColor(0, (int)Android.Graphics.Color.Gray);
                        typedArray.Recycle();
                    }

                    var background = CreateBackgroundDrawable(Android.Graphics.Color.Transparent, pressedColor);

                    imageButton.SetBackground(background);

                    // Both listeners are single shared instances holding no state. Setting Tag to
                    // this renderer is what lets them route events back here, and Dispose clears
                    // all three.
                    imageButton.SetOnClickListener(ButtonClickListener.Instance.Value);
                    imageButton.SetOnTouchListener(ButtonTouchListener.Instance.Value);
                    imageButton.Tag = this;

                    SetNativeControl(imageButton);
                }

                UpdateBitmap();
                UpdateImagePadding();
            }
        }

        #endregion

        #region Event handlers

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // A change to either image reloads both, because the selector is always built from the
            // pair.
            if (e.PropertyName == BaseTools.XamarinForms.UI.Controls.ImageButton.SourceProperty.PropertyName ||
                e.PropertyName == BaseTools.XamarinForms.UI.Controls.ImageButton.PressedSourceProperty.PropertyName)
            {
                UpdateBitmap();
            }
            else if (e.PropertyName == BaseTools.XamarinForms.UI.Controls.ImageButton.ImagePaddingProperty.PropertyName)
            {
                UpdateImagePadding();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds a drawable that shows the pressed bitmap in the pressed state and the default
        /// bitmap otherwise. The pressed entry is added first because a StateListDrawable uses the
        /// first matching entry, and the empty state set matches every state; in the reverse order
        /// the pressed image would never show. A null bitmap leaves its entry out, so two nulls
        /// give an empty selector.
        /// </summary>
        protected virtual StateListDrawable CreateSelector(Bitmap bitmap, Bitmap pressedBitmap)
        {
            var selector = new StateListDrawable();

            var defaultDrawable = bitmap != null ? new BitmapDrawable(Context.Resources, bitmap) : null;
            var pressedDrawable = pressedBitmap != null ? new BitmapDrawable(Context.Resources, pressedBitmap) : null;

            if (pressedDrawable != null)
            {
                selector.AddState(new[] { Android.Resource.Attribute.StatePressed }, pressedDrawable);
            }

            if (defaultDrawable != null)
            {
                selector.AddState(new int[] { }, defaultDrawable);
            }

            return selector;
        }

        /// <summary>
        /// The two images load one after the other. If the normal image comes back null and Source
        /// is a file source, the file name is passed to ResourceManager.GetDrawableByName and the
        /// returned resource is shown instead, without any pressed image.
        /// </summary>
        protected virtual async void UpdateBitmap()
        {
            Bitmap defaultImage = await LoadBitmap(Element?.Source);
            Bitmap pressedImage = await LoadBitmap(Element?.PressedSource);

            if (!_isDisposed)
            {
                if (defaultImage == null)
                {
                    if (Element?.Source is FileImageSource fileImageSource)
                    {
                        Control.SetImageResource(ResourceManager.GetDrawableByName(fileImageSource.File));
                    }
                }
                else
                {
                    Control.SetImageDrawable(CreateSelector(defaultImage, pressedImage));
                }

                defaultImage?.Dispose();
                pressedImage?.Dispose();

                ((IVisualElementController)Element)?.NativeSizeChanged();
            }
        }

        /// <summary>
        /// Returns null in three cases: a null source, a load that throws, or an element that was
        /// removed while loading. A thrown exception is only written to the console. When the
        /// element is gone, any loaded bitmap is disposed before returning null.
        /// FileImageSourceHandler is used for every kind of source.
        /// </summary>
        protected virtual async Task<Bitmap> LoadBitmap(ImageSource imageSource)
        {
            if (imageSource != null)
            {
                Bitmap bitmap = null;

                try
                {
                    bitmap = await new FileImageSourceHandler().LoadImageAsync(imageSource, Context);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Can't load image: " + ex);
                }

                if (Element == null)
                {
                    bitmap?.Dispose();
                    return null;
                }

                return bitmap;
            }

            return null;
        }

        /// <summary>
        /// The body runs only once. The listeners and Tag are cleared only when disposing managed
        /// state, so the shared listener instances can no longer reach this renderer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            if (disposing && Control != null)
            {
                Control.SetOnClickListener(null);
                Control.SetOnTouchListener(null);
                Control.Tag = null;
            }

            base.Dispose(disposing);
        }

        private void UpdateImagePadding()
        {
            if (Element != null && Control != null)
            {
                // ImagePadding is in device-independent units. Multiplying by density and
                // truncating gives pixels, applied equally to all four sides; for example, 8 at
                // density 2.75 gives 22.
                int padding = (int)(Element.ImagePadding * Resources.DisplayMetrics.Density);
                Control.SetPadding(padding, padding, padding, padding);
            }
        }

        /// <summary>
        /// On API 21 and up this returns a ripple in the pressed color over transparent content,
        /// masked by a white oval so the ripple is clipped to an oval. Older versions get a state
        /// list that switches to a pressed-color oval and fades out over 200 ms on release.
        /// </summary>
        private Drawable CreateBackgroundDrawable(Android.Graphics.Color normalColor, Android.Graphics.Color pressedColor)
        {
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                var contentDrawable = new ColorDrawable(normalColor);
                var rippleDrawable = new RippleDrawable(Android.Content.Res.ColorStateList.ValueOf(pressedColor), contentDrawable, GetShapeDrawable(Android.Graphics.Color.White));

                return rippleDrawable;
            }

            var stateDrawable = new StateListDrawable();

            stateDrawable.SetExitFadeDuration(200);
            
            // The pressed entry must come before the empty catch-all state, which matches every
            // state.
            stateDrawable.AddState(new[] { Android.Resource.Attribute.StatePressed }, GetShapeDrawable(pressedColor));
            stateDrawable.AddState(new int[] { }, GetShapeDrawable(normalColor));

            return stateDrawable;
        }

        private Drawable GetShapeDrawable(Android.Graphics.Color color)
        {
            var shapeDrawable = new ShapeDrawable(new OvalShape());
            shapeDrawable.Paint.Color = color;

            return shapeDrawable;
        }

        private class ButtonClickListener : Java.Lang.Object, IOnClickListener
        {
            public static readonly Lazy<ButtonClickListener> Instance = new Lazy<ButtonClickListener>(() => new ButtonClickListener());

            public void OnClick(View v)
            {
                // Tag holds the renderer set in OnElementChanged, or null after Dispose, in which
                // case the click is ignored.
                var renderer = v.Tag as ImageButtonRenderer;

                renderer?.Element?.OnClicked();
            }
        }

        private class ButtonTouchListener : Java.Lang.Object, IOnTouchListener
        {
            public static readonly Lazy<ButtonTouchListener> Instance = new Lazy<ButtonTouchListener>(() => new ButtonTouchListener());

            /// <summary>
            /// Down and Up map to OnPressed and OnReleased on the element; all other actions, such
            /// as Cancel, are ignored. Returning false leaves the event unconsumed, so the view
            /// still handles it and the click listener can fire.
            /// </summary>
            public bool OnTouch(View v, MotionEvent e)
            {
                var renderer = v.Tag as ImageButtonRenderer;

                if (renderer != null)
                {
                    switch (e.Action)
                    {
                        case MotionEventActions.Down:
                            renderer.Element?.OnPressed();
                            break;
                        case MotionEventActions.Up:
                            renderer.Element?.OnReleased();
                            break;
                    }
                }

                return false;
            }
        }

        #endregion
    }
}
