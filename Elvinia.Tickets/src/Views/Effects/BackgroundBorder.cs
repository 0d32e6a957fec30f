/*
 * Attached properties that describe a rounded, optionally shadowed background for any element,
 * plus the routing effect that carries it to the platform. Only HasBackgroundBorder acts: its
 * change handler adds or removes a single BackgroundBorderEffect through ElviniaEffect.Toggle. The
 * other five properties just store values on the element, so setting them alone changes nothing on
 * screen here.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Effects
{
    /// <summary>
    /// A native rounded border (Color, CornerRadius) with a BackgroundColor fill and, while HasShadow
    /// is set, a shadow of ShadowRadius. HasBackgroundBorder puts the effect on the element and takes
    /// it off again.
    /// </summary>
    public static class BackgroundBorder
    {
        /// <summary>
        /// Toggle adds the effect only when none is present and removes only an existing one, so
        /// repeated true or false values neither stack nor fail.
        /// </summary>
        public static readonly BindableProperty HasBackgroundBorderProperty = BindableProperty.CreateAttached("HasBackgroundBorder", typeof(bool), typeof(BackgroundBorder), false,
            propertyChanged: (bindable, oldValue, newValue) => ElviniaEffect.Toggle<BackgroundBorderEffect>(bindable, (bool)newValue));

        public static readonly BindableProperty ColorProperty = BindableProperty.CreateAttached("Color", typeof(Color), typeof(BackgroundBorder), Color.Default);

        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(BackgroundBorder), Color.Default);

        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.CreateAttached("CornerRadius", typeof(double), typeof(BackgroundBorder), 0d);

        public static readonly BindableProperty HasShadowProperty = BindableProperty.CreateAttached("HasShadow", typeof(bool), typeof(BackgroundBorder), false);

        public static readonly BindableProperty ShadowRadiusProperty = BindableProperty.CreateAttached("ShadowRadius", typeof(double), typeof(BackgroundBorder), 0d);

        /// <summary>
        /// The static Get and Set pairs follow the attached-property naming that XAML uses to write
        /// BackgroundBorder.Color and the like on any element.
        /// </summary>
        public static bool GetHasBackgroundBorder(BindableObject view) => (bool)view.GetValue(HasBackgroundBorderProperty);

        public static void SetHasBackgroundBorder(BindableObject view, bool value) => view.SetValue(HasBackgroundBorderProperty, value);

        public static Color GetColor(BindableObject view) => (Color)view.GetValue(ColorProperty);

        public static void SetColor(BindableObject view, Color value) => view.SetValue(ColorProperty, value);

        public static Color GetBackgroundColor(BindableObject view) => (Color)view.GetValue(BackgroundColorProperty);

        public static void SetBackgroundColor(BindableObject view, Color value) => view.SetValue(BackgroundColorProperty, value);

        public static double GetCornerRadius(BindableObject view) => (double)view.GetValue(CornerRadiusProperty);

        public static void SetCornerRadius(BindableObject view, double value) => view.SetValue(CornerRadiusProperty, value);

        public static bool GetHasShadow(BindableObject view) => (bool)view.GetValue(HasShadowProperty);

        public static void SetHasShadow(BindableObject view, bool value) => view.SetValue(HasShadowProperty, value);

        public static double GetShadowRadius(BindableObject view) => (double)view.GetValue(ShadowRadiusProperty);

        public static void SetShadowRadius(BindableObject view, double value) => view.SetValue(ShadowRadiusProperty, value);
    }

    public class BackgroundBorderEffect : ElviniaEffect
    {
        /// <summary>
        /// Passes its class name, which ElviniaEffect prefixes with the resolution group to form
        /// the id that the platform effect must be exported under.
        /// </summary>
        public BackgroundBorderEffect()
            : base(nameof(BackgroundBorderEffect))
        {
        }
    }
}
