/*
 * Renders RippleButton on Android with state-dependent background, border and text colors, icon
 * margins and line-break handling. When an element attaches, it removes the all-caps
 * transformation and the press animator, optionally drops padding, and then applies text colors,
 * image margin and line-break mode. Later property changes go to the matching updater, and
 * CornerRadius changes rebuild the background through the overridden UpdateBackgroundColor. The
 * shared ColorStates array orders its entries pressed, disabled, default, and every color array
 * passed with it follows that same order.
 */
using System;
using System.ComponentModel;
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables.Shapes;
using AndroidX.AppCompat.Widget;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Elvinia.Tickets.Renderers;
using BaseTools.XamarinForms.Platform.Utility;
using Elvinia.Tickets.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using ColorUtils = BaseTools.XamarinForms.Platform.Utility.ColorUtils;
using Drawable = Android.Graphics.Drawables.Drawable;
using GradientDrawable = Android.Graphics.Drawables.GradientDrawable;
using RectF = Android.Graphics.RectF;
using RippleDrawable = Android.Graphics.Drawables.RippleDrawable;
using ShapeDrawable = Android.Graphics.Drawables.ShapeDrawable;
using StateListDrawable = Android.Graphics.Drawables.StateListDrawable;
using TemplateRippleButton = Elvinia.Tickets.Views.Controls.RippleButton;

[assembly: ExportRenderer(typeof(TemplateRippleButton), typeof(RippleButtonRenderer))]
namespace Elvinia.Tickets.Renderers
{
    [Preserve(AllMembers = true)]
    public class RippleButtonRenderer : Xamarin.Forms.Platform.Android.AppCompat.ButtonRenderer
    {
        public RippleButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            // The base runs first, so Control exists before it is configured below.
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Without a transformation method the text is shown exactly as given, not in
                // capitals.
                Control.TransformationMethod = null;

                if (Build.VERSION.SdkInt >= BuildVersionCodes.LollipopMr1)
                {
                    // Removes the animator that changes elevation when the button is pressed.
                    Control.StateListAnimator = null;
                }

                // The cast relies on this renderer being exported only for RippleButton and its
                // subclasses.
                if (!((TemplateRippleButton)Element).HasSystemPaddings)
                {
                    Control.SetPadding(0, 0, 0, 0);
                }

                UpdateTitleColors();
                UpdateImageMargin();
                UpdateLineBreakMode();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only the first matching branch runs, and each one refreshes just the native property
            // that depends on the changed value.
            if (e.PropertyName == Xamarin.Forms.Button.CornerRadiusProperty.PropertyName)
            {
                UpdateBackgroundColor();
            }
            else if (e.PropertyName == TemplateRippleButton.ImageMarginProperty.PropertyName)
            {
                UpdateImageMargin();
            }
            else if (e.PropertyName == TemplateRippleButton.NormalTextColorProperty.PropertyName
                || e.PropertyName == TemplateRippleButton.PressedTextColorProperty.PropertyName
                || e.PropertyName == TemplateRippleButton.DisabledTextColorProperty.PropertyName)
            {
                UpdateTitleColors();
            } else if (e.PropertyName == TemplateRippleButton.LineBreakModeProperty.PropertyName)
            {
                UpdateLineBreakMode();
            }
        }

        /// <summary>
        /// For a RippleButton this replaces the base background entirely, because the early return
        /// skips the base call. Any other element, or a missing control, falls through to the base.
        /// </summary>
        protected override void UpdateBackgroundColor()
        {
            if (Control != null)
            {
                if (Element is TemplateRippleButton rippleButton)
                {
                    Drawable drawable;

                    if (rippleButton.IsRippleEnabled)
                    {
                        // The ripple color is PressedColor lightened or darkened by 0.4. The
                        // gradient drawable is the visible content, and the rounded ShapeDrawable
                        // is the mask that clips the ripple to the button's shape.
                        drawable = new RippleDrawable(ColorStateList.ValueOf(ColorUtils.LightenOrDarken(rippleButton.PressedColor.ToAndroid(), 0.4)), GetShapeGradientDrawable(rippleButton), GetShapeDrawable(rippleButton));
                    }
                    else
                    {
                        drawable = GetShapeGradientDrawable(rippleButton);
                    }

                    Control.SetBackground(drawable);
                    return;
                }
            }

            base.UpdateBackgroundColor();
        }

        /// <summary>
        /// The fill is PressedColor when pressed, DisabledColor when disabled, and NormalColor
        /// otherwise. Below Lollipop no fill, radius or stroke is set, so the returned drawable is
        /// a bare GradientDrawable.
        /// </summary>
        private Drawable GetShapeGradientDrawable(TemplateRippleButton rippleButton)
        {
            var gradientDrawable = new GradientDrawable();
            int[] colors =
            {
                rippleButton.PressedColor.ToAndroid(),
                rippleButton.DisabledColor.ToAndroid(),
                rippleButton.NormalColor.ToAndroid()
            };

            // Ordered the same way as ColorStates.
            int[] strokeColors =
            {
                rippleButton.NormalColor.ToAndroid(),
                rippleButton.DisabledColor.ToAndroid(),
                rippleButton.BackgroundBorderColor.ToAndroid()
          };

            var colorStateList = new ColorStateList(ColorStates, colors);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                gradientDrawable.SetColor(colorStateList);
                // CornerRadius is in dp and converted to pixels.
                gradientDrawable.SetCornerRadius(Context.ToPixels(Element.CornerRadius));

                var strokeColorStateList = new ColorStateList(ColorStates, strokeColors);
                // The border is NormalColor when pressed, DisabledColor when disabled, and
                // BackgroundBorderColor otherwise, with the width converted from dp to pixels.
                gradientDrawable.SetStroke((int)Context.ToPixels(rippleButton.BackgroundBorderWidth), strokeColorStateList);
            }

            return gradientDrawable;
        }

        /// <summary>
        /// Builds the ripple mask from eight radii, an x and a y value for each of the four
        /// corners, all set to the corner radius in pixels. With a CornerRadius of 8 at density 2,
        /// every radius is 16 px. The inset is null, so the shape is solid and the inner radii have
        /// no effect.
        /// </summary>
        private Drawable GetShapeDrawable(TemplateRippleButton rippleButton)
        {
            var shape = new float[8];
            Array.Fill(shape, Context.ToPixels(Element.CornerRadius));
            var shapeDrawable = new ShapeDrawable(new RoundRectShape(shape, null, shape));
            shapeDrawable.Paint.Color = rippleButton.NormalColor.ToAndroid();
            return shapeDrawable;
        }

        private void UpdateTitleColors()
        {
            if (Control != null)
            {
                if (Element is TemplateRippleButton rippleButton)
                {
                    // Colors are in ColorStates order: pressed, disabled, then the default.
                    var colors = new int[] { rippleButton.PressedTextColor.ToAndroid(), rippleButton.DisabledTextColor.ToAndroid(), rippleButton.NormalTextColor.ToAndroid() };

                    Control.SetTextColor(new ColorStateList(ColorStates, colors));
                }
            }
        }

        private void UpdateImageMargin()
        {
            if (Control != null)
            {
                if (Element is TemplateRippleButton rippleButton)
                {
                    var imageMargin = rippleButton.ImageMargin;

                    // A zero margin leaves the icons and the padding exactly as they are.
                    if (imageMargin == new Thickness(0))
                    {
                        return;
                    }

                    var compoundDrawables = Control.GetCompoundDrawables();
                    foreach (var drawable in compoundDrawables)
                    {
                        if (drawable != null && drawable.IntrinsicHeight > 0)
                        {
                            // The icon height shrinks by the top margin, and the width follows the
                            // aspect ratio. For a 48×48 icon with Top = 4 dp at density 2, the top
                            // is 8, iconSize is 40 and adjustedWidth is 40, which gives bounds of
                            // (8, 8, 40, 40).
                            var iconSize = drawable.IntrinsicHeight - (int)Context.ToPixels(imageMargin.Top);
                            // This is floating-point division, so an icon 48 wide and 24 high gives 2,
                            // and one 24 wide and 48 high gives 0.5.
                            var aspectRatio = (float)drawable.IntrinsicWidth / drawable.IntrinsicHeight;
                            var adjustedWidth = (int)(iconSize * aspectRatio);
                            drawable.SetBounds(drawable.IntrinsicWidth - adjustedWidth, (int)Context.ToPixels(imageMargin.Top), adjustedWidth, iconSize);
                        }
                    }

                    // The left and right margins become horizontal padding, and top and bottom
                    // padding are kept. The right margin is also used as the gap between icon and
                    // text.
                    Control.SetPadding((int)Context.ToPixels(imageMargin.Left), Control.PaddingTop, (int)Context.ToPixels(imageMargin.Right), Control.PaddingBottom);
                    Control.CompoundDrawablePadding = (int)Context.ToPixels(imageMargin.Right);
                }
            }
        }

        /// <summary>
        /// The three truncation modes force a single line with the ellipsis at the start, middle or
        /// end. NoWrap stays single-line without an ellipsis, and both wrap modes allow several
        /// lines. Any other value leaves the control unchanged.
        /// </summary>
        private void UpdateLineBreakMode()
        {
            if (Control != null)
            {
                if (Element is TemplateRippleButton rippleButton)
                {
                    switch (rippleButton.LineBreakMode)
                    {
                        case Xamarin.Forms.LineBreakMode.HeadTruncation:
                            Control.Ellipsize = TextUtils.TruncateAt.Start;
                            Control.SetSingleLine(true);
                            break;

                        case Xamarin.Forms.LineBreakMode.MiddleTruncation:
                            Control.Ellipsize = TextUtils.TruncateAt.Middle;
                            Control.SetSingleLine(true);
                            break;

                        case Xamarin.Forms.LineBreakMode.TailTruncation:
                            Control.Ellipsize = TextUtils.TruncateAt.End;
                            Control.SetSingleLine(true);
                            break;

                        case Xamarin.Forms.LineBreakMode.NoWrap:
                            Control.Ellipsize = null;
                            Control.SetSingleLine(true);
                            break;

                        case Xamarin.Forms.LineBreakMode.CharacterWrap:
                            // Spaces become non-breaking spaces, so lines can no longer break at
                            // spaces and wrapping falls inside words. The change is written back
                            // to the element's own Text.
                            Element.Text = Element.Text.Replace(' ', '\u00A0');
                            Control.Ellipsize = null;
                            Control.SetSingleLine(false);
                            break;

                        case Xamarin.Forms.LineBreakMode.WordWrap:
                            Control.Ellipsize = null;
                            Control.SetSingleLine(false);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Android uses the first entry that matches the view's state, so pressed wins over
        /// disabled. The minus sign means "not enabled", and the empty set matches every remaining
        /// state.
        /// </summary>
        private static readonly int[][] ColorStates =
        {
            new []{ Android.Resource.Attribute.StatePressed },
            new []{ -Android.Resource.Attribute.StateEnabled },
            new int[] {}
        };
    }
}
