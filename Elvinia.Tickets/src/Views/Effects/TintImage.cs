/*
 * Attached properties for images, used together with TintImageEffect. Each change of HasTint
 * passes the new flag to ElviniaEffect.Toggle with TintImageEffect. TintColor has no change
 * handler, so changing it alone starts nothing here. It is only a stored value on the view.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Effects
{
    /// <summary>
    /// HasTint puts a TintImageEffect on an image, which draws the image in TintColor, and takes it
    /// off again.
    /// </summary>
    public static class TintImage
    {
        public static readonly BindableProperty HasTintProperty = BindableProperty.CreateAttached("HasTint", typeof(bool), typeof(TintImage), false,
            propertyChanged: (bindable, oldValue, newValue) => ElviniaEffect.Toggle<TintImageEffect>(bindable, (bool)newValue));

        /// <summary>
        /// Holds Color.Default until SetTintColor is called on the view; no handler runs when the
        /// value changes.
        /// </summary>
        public static readonly BindableProperty TintColorProperty = BindableProperty.CreateAttached("TintColor", typeof(Color), typeof(TintImage), Color.Default);

        public static bool GetHasTint(BindableObject view) => (bool)view.GetValue(HasTintProperty);

        public static void SetHasTint(BindableObject view, bool value) => view.SetValue(HasTintProperty, value);

        public static Color GetTintColor(BindableObject view) => (Color)view.GetValue(TintColorProperty);

        public static void SetTintColor(BindableObject view, Color value) => view.SetValue(TintColorProperty, value);
    }

    public class TintImageEffect : ElviniaEffect
    {
        /// <summary>
        /// Passes its own class name to the base constructor, in the same way TabbedPageEffect
        /// does.
        /// </summary>
        public TintImageEffect()
            : base(nameof(TintImageEffect))
        {
        }
    }
}
