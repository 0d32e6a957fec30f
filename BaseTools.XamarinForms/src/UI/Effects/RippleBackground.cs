/*
 * Attached properties that let XAML switch a ripple touch effect on or off for any element.
 * Changing HasRippleBackground adds or removes a RippleBackgroundEffect in the element's Effects.
 * Color is only stored on the element here, for the platform side to read.
 */
using System.Linq;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Effects
{
    /// <summary>
    /// HasRippleBackground puts a RippleBackgroundEffect on the element (and takes it off again);
    /// Color is the ripple's background colour, Default for the theme's selectable background.
    /// </summary>
    public static class RippleBackground
    {
        public static readonly BindableProperty HasRippleBackgroundProperty = BindableProperty.CreateAttached("HasRippleBackground", typeof(bool), typeof(RippleBackground), false,
            propertyChanged: OnHasRippleBackgroundChanged);

        public static readonly BindableProperty ColorProperty = BindableProperty.CreateAttached("Color", typeof(Color), typeof(RippleBackground), Color.Default);

        public static bool GetHasRippleBackground(BindableObject view) => (bool)view.GetValue(HasRippleBackgroundProperty);

        public static void SetHasRippleBackground(BindableObject view, bool value) => view.SetValue(HasRippleBackgroundProperty, value);

        public static Color GetColor(BindableObject view) => (Color)view.GetValue(ColorProperty);

        public static void SetColor(BindableObject view, Color value) => view.SetValue(ColorProperty, value);

        private static void OnHasRippleBackgroundChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // On a bindable that is not an Element, the flag is stored but changes nothing.
            if (!(bindable is Element element))
            {
                return;
            }

            // The handler looks for an existing effect first, so setting true twice adds no second
            // effect. Setting false removes only the first RippleBackgroundEffect found.
            var effect = element.Effects.OfType<RippleBackgroundEffect>().FirstOrDefault();
            if ((bool)newValue && effect == null)
            {
                element.Effects.Add(new RippleBackgroundEffect());
            }
            else if (!(bool)newValue && effect != null)
            {
                element.Effects.Remove(effect);
            }
        }
    }
}
