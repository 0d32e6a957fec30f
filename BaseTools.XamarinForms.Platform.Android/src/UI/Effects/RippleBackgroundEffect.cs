/*
 * Gives a view a touch-feedback background. Its color comes from the RippleBackground attached
 * color or, when that is Default, from the effect's own BackgroundColor. On attach it subscribes a
 * touch handler and installs the drawable, a change of the attached color rebuilds the drawable,
 * and detach removes both. A Default color uses the theme's selectableItemBackground. Otherwise
 * API 21 and later get a RippleDrawable and older versions a StateListDrawable, both with rounded
 * corners.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Util;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using RippleBackground = BaseTools.XamarinForms.UI.Effects.RippleBackground;
using FormsRippleBackgroundEffect = BaseTools.XamarinForms.UI.Effects.RippleBackgroundEffect;
using BaseTools.XamarinForms.Platform.Utility;
using BaseTools.XamarinForms.UI.Effects;
using Color = Xamarin.Forms.Color;
using NView = Android.Views.View;

[assembly: ExportEffect(typeof(BaseTools.XamarinForms.Platform.UI.Effects.RippleBackgroundEffect), "RippleBackgroundEffect")]
namespace BaseTools.XamarinForms.Platform.UI.Effects;

public class RippleBackgroundEffect : PlatformEffect
{
    #region Properties

    /// <summary>
    /// The color set on the element through the RippleBackground attached property.
    /// </summary>
    private Color ElementRippleColor => RippleBackground.GetColor(Element);

    /// <summary>
    /// The first effect of the Forms type on the element, or null when none is attached.
    /// </summary>
    private FormsRippleBackgroundEffect Effect => Element.Effects.FirstOrDefault(e => e is FormsRippleBackgroundEffect) 
        as FormsRippleBackgroundEffect;

    #endregion

    #region Methods

    protected override void OnAttached()
    {
        try
        {
            var effect = Effect;
            if (effect == null) 
                return;

            // Control is null for elements without a native control, so the container view is used
            // instead.
            var view = Control ?? Container;
            if (view == null)
                return;

            view.Touch += OnControlTouched;

            var color = ElementRippleColor == Color.Default ? effect.BackgroundColor : ElementRippleColor;

            UpdateBackgroundDrawable(view, color, effect.BorderRadius);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Cannot set property on attached control. Error: " + ex.Message);
        }
    }

    protected override void OnDetached()
    {
        var view = Control ?? Container;

        if (view != null)
        {
            try
            {
                view.SetBackground(null);
                view.Touch -= OnControlTouched;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot detach effect. Error: " + ex.Message);
            }
        }
    }

    protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
    {
        base.OnElementPropertyChanged(args);

        if (args.PropertyName == RippleBackground.ColorProperty.PropertyName)
        {
            try
            {
                var effect = Effect;
                if (effect == null) 
                    return;

                var view = Control ?? Container;
                if (view != null)
                {
                    UpdateBackgroundDrawable(view, ElementRippleColor, effect.BorderRadius);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot set property on attached control. Error: " + ex.Message);
            }
        }
    }

    private void UpdateBackgroundDrawable(NView nativeView, Color backgroundColor, double borderRadius)
    {
        if (backgroundColor == Color.Default)
        {
            // Resolves the theme attribute to a drawable resource id. The TypedArray is recycled
            // once the id has been read.
            var attrs = new[] { Android.Resource.Attribute.SelectableItemBackground };
            var ta = nativeView.Context.Theme.ObtainStyledAttributes(attrs);
            var resourceId = ta.GetResourceId(0, 0);
            nativeView.SetBackgroundResource(resourceId);
            ta.Recycle();
        }
        else
        {
            // Converts the border radius from device-independent units to pixels before the shapes
            // are built.
            var background = CreateBackgroundDrawable(backgroundColor.ToAndroid(), nativeView.Context.ToPixels(borderRadius));
            nativeView.SetBackground(background);
        }
    }

    private void OnControlTouched(object sender, NView.TouchEventArgs e)
    {
        switch (e.Event.ActionMasked)
        {
            case MotionEventActions.Down:
            {
                if (sender is NView nView)
                {
                    nView.Pressed = true;

                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    {
                        // Moves the ripple origin to the touch point. SetHotspot exists only from
                        // API 21.
                        nView.Background.SetHotspot(e.Event.GetX(), e.Event.GetY());
                    }
               }

                break;
            }
            case MotionEventActions.Up:
            case MotionEventActions.Cancel:
            case MotionEventActions.Outside:
            {
                if (sender is NView nView)
                    nView.Pressed = false;

                break;
            }
        }

        // Leaving the event unhandled lets the view's own touch processing, such as click
        // handling, still run.
        e.Handled = false;
    }

    private Drawable CreateBackgroundDrawable(Android.Graphics.Color color, float borderRadius)
    {
        if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
        {
            // The second drawable is the visible content, and the third is the mask that keeps the
            // ripple inside the rounded shape.
            return new RippleDrawable
            (
                // Esta es la parte de la ondulación que se 
                // puede ver mientras toca
                ColorStateList.ValueOf(ColorUtils.LightenOrDarken(color, 0.4)),

                GetShapeDrawable(color, borderRadius),

                GetShapeDrawable(color, borderRadius)
            );
        }
        else
        {
            // On older API levels each state shows a shape made lighter or darker by
            // LightenOrDarken, and leaving a state fades out over 200 ms.
            var states = new StateListDrawable();
            states.SetExitFadeDuration(200);

            states.AddState(new[] { Android.Resource.Attribute.StatePressed }, GetShapeDrawable(ColorUtils.LightenOrDarken(color, 0.2), borderRadius));
            states.AddState(new[] { Android.Resource.Attribute.StateFocused }, GetShapeDrawable(ColorUtils.LightenOrDarken(color, 0.4), borderRadius));
            // The empty state set matches any state, so it must be added last, after pressed and
            // focused, or it would hide them.
            states.AddState(Array.Empty<int>(), GetShapeDrawable(color, borderRadius));

            return states;
        }
    }

    private Drawable GetShapeDrawable(Android.Graphics.Color color, float borderRadius)
    {
        // Eight radii, an x and a y value for each corner. A radius of 8 at density 2 fills all
        // eight entries with 16.
        var corners = new float[8];
        Array.Fill(corners, borderRadius);

        // With a null inset RoundRectShape draws a solid shape, so the inner radii have no effect.
        return new ShapeDrawable
        (
            new RoundRectShape(corners, null, corners)
        )
        {
            Paint = { Color = color }
        };
    }
    #endregion
}
