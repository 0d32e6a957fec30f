/*
 * Extends the Forms Android button renderer for RippleButton. It clears the text transformation
 * method and the state list animator, optionally removes system padding, and replaces the
 * background with a rounded shape that reacts to presses. UpdateBackgroundColor uses the theme's
 * selectable item background when no color is set. Otherwise it builds a ripple (API 21 and up) or
 * a pressed/focused state list from the color and the corner radius converted to pixels.
 * UpdateImageMargin resizes the compound drawables and sets horizontal padding from ImageMargin,
 * and changes to CornerRadius or ImageMargin re-run the matching update.
 */
using System;
using System.ComponentModel;
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Runtime;
using Android.Text.Method;
using Android.Widget;
using BaseTools.XamarinForms.Platform.Utility;
using BaseTools.XamarinForms.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidButton = Android.Widget.Button;

namespace BaseTools.XamarinForms.Platform.UI.Controls
{
    [PreserveAttribute(AllMembers = true)]
    public class RippleButtonRenderer : Xamarin.Forms.Platform.Android.AppCompat.ButtonRenderer
    {
        #region Constructors

        public RippleButtonRenderer(Context context)
            : base(context)
        {
        }

        #endregion

        #region Protected methods

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // With no transformation method, the text is shown exactly as given instead of
                // being transformed by the button style.
                Control.TransformationMethod = null;

                if ((int)Build.VERSION.SdkInt >= 22)
                {
                    // Clearing the state list animator removes the elevation change the button
                    // would otherwise animate on press.
                    Control.StateListAnimator = null;
                }

                // Padding is zeroed unless the element asks to keep the system paddings.
                if (!((RippleButton)Element).HasSystemPaddings)
                {
                    Control.SetPadding(0, 0, 0, 0);
                }

                UpdateImageMargin();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The corner radius is baked into the background drawable, so a change to it rebuilds
            // the background.
            if (e.PropertyName == Xamarin.Forms.Button.CornerRadiusProperty.PropertyName)
            {
                UpdateBackgroundColor();
            }
            else if (e.PropertyName == RippleButton.ImageMarginProperty.PropertyName)
            {
                UpdateImageMargin();
            }
        }

        protected override void UpdateBackgroundColor()
        {
            if (Element != null && Control != null)
            {
                // With the default color, the background falls back to the theme's
                // selectableItemBackground resource id, or 0 if the theme lacks it, giving the
                // platform's standard press feedback.
                if (Element.BackgroundColor == Xamarin.Forms.Color.Default)
                {
#pragma warning disable XA1006 // Do not use Activity-only values from application themes
                    int[] attrs = new int[] { Android.Resource.Attribute.SelectableItemBackground };
#pragma warning restore XA1006 // Do not use Activity-only values from application themes
                    TypedArray typedArray = Context.Theme.ObtainStyledAttributes(attrs);
                    int backgroundResource = typedArray.GetResourceId(0, 0);
                    Control?.SetBackgroundResource(backgroundResource);
                    typedArray.Recycle();
                }
                else
                {
                    var background = CreateBackgroundDrawable(Element.BackgroundColor.ToAndroid(), Context.ToPixels(Element.CornerRadius));

                    Control.SetBackground(background);
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// On API 21 and up, the ripple's content and mask are the same rounded shape in the base
        /// color, and the ripple color is the base color passed through ColorUtils.LightenOrDarken
        /// with 0.4. Before API 21, the state list uses 0.2 for pressed, 0.4 for focused and the
        /// plain color otherwise. These are checked in that order and fade out over 200 ms.
        /// </summary>
        private Drawable CreateBackgroundDrawable(Android.Graphics.Color color, float borderRadius)
        {
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                var rippleDrawable = new RippleDrawable(Android.Content.Res.ColorStateList.ValueOf(ColorUtils.LightenOrDarken(color, 0.4)), GetShapeDrawable(color, borderRadius), GetShapeDrawable(color, borderRadius));

                return rippleDrawable;
            }

            var stateDrawable = new StateListDrawable();

            stateDrawable.SetExitFadeDuration(200);

            stateDrawable.AddState(new[] { Android.Resource.Attribute.StatePressed }, GetShapeDrawable(ColorUtils.LightenOrDarken(color, 0.2), borderRadius));
            stateDrawable.AddState(new[] { Android.Resource.Attribute.StateFocused }, GetShapeDrawable(ColorUtils.LightenOrDarken(color, 0.4), borderRadius));
            stateDrawable.AddState(new int[] { }, GetShapeDrawable(color, borderRadius));

            return stateDrawable;
        }

        private Drawable GetShapeDrawable(Android.Graphics.Color color, float borderRadius)
        {
            // RoundRectShape takes eight values, an x and a y radius for each corner, so filling
            // all eight gives four equal circular corners. With a null inset there is no inner
            // cutout, so the shape is filled.
            var radius = new float[8];
            Array.Fill(radius, borderRadius);
            var shapeDrawable = new ShapeDrawable(new RoundRectShape(radius, null, radius));
            shapeDrawable.Paint.Color = color;

            return shapeDrawable;
        }

        private void UpdateImageMargin()
        {
            if (Control != null)
            {
                if (Element is RippleButton rippleButton)
                {
                    // A default Thickness, all zeros, leaves the drawables and the padding
                    // untouched.
                    if (rippleButton.ImageMargin != default(Thickness))
                    {
                        // Bottom is not used below.
                        var (left, top, right, bottom) = rippleButton.ImageMargin;

                        var leftDp = left;
                        var topDp = top;
                        var rightDp = right;

                        var drawables = Control.GetCompoundDrawables();

                        foreach (var drawable in drawables)
                        {
                            if (drawable != null && drawable.IntrinsicHeight > 0)
                            {
                                // Each drawable shrinks by the top margin and keeps its aspect
                                // ratio. For example, a 48x32 px drawable with a top margin
                                // converting to 4 px gets height 28 and width 42, giving bounds
                                // left 6, top 4, right 42, bottom 28.
                                var height = drawable.IntrinsicHeight - (int)Context.ToPixels(topDp);
                                // Floating-point division: a 48x32 image gives 1.5.
                                var aspectRatio = (float)drawable.IntrinsicWidth / drawable.IntrinsicHeight;
                                var width = (int)(height * aspectRatio);

                                drawable.SetBounds(
                                    left: drawable.IntrinsicWidth - width,
                                    top: (int)Context.ToPixels(topDp),
                                    right: width,
                                    bottom: height);
                            }
                        }

                        // The left and right margins become horizontal padding in pixels. The
                        // right margin also sets the gap between the drawable and the text.
                        Control.SetPadding((int)Context.ToPixels(leftDp), Control.PaddingTop, (int)Context.ToPixels(rightDp), Control.PaddingBottom);

                        Control.CompoundDrawablePadding = (int)Context.ToPixels(rightDp);
                    }
                }
            }
        }

        #endregion
    }
}
