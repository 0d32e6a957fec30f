/*
 * Attached properties for text inputs that are carried out by a TextInputEffect. Three of them, on
 * change, make sure the element holds a TextInputEffect and pass it the property with its old and
 * new value. IsNativePaddingSupported has no change handler and only stores a
 * NativePaddingSupportMode set through its setter. Values set on an object that is not an Element
 * are stored but forwarded nowhere.
 */
using System.Linq;
using BaseTools.XamarinForms.UI.Effects;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Extensions
{
    /// <summary>
    /// Tri-state for IsNativePaddingSupported: Unknown is the default until NotSupported or
    /// Supported is set.
    /// </summary>
    public enum NativePaddingSupportMode
    {
        Unknown,
        NotSupported,
        Supported
    }

    /// <summary>
    /// Attached properties for Entry/Editor handled by the platform's TextInputEffect. Setting one
    /// puts a TextInputEffect on the element and forwards the change to it; the platform effect
    /// reports back whether it supports NativePadding.
    /// </summary>
    public static class TextInputExtensions
    {
        /// <summary>
        /// IsPrimitiveMode, NativePadding and IsPasswordVisible all go through ForwardToEffect, so
        /// their changes on one element reach the same effect instance.
        /// </summary>
        public static readonly BindableProperty IsPrimitiveModeProperty = BindableProperty.CreateAttached("IsPrimitiveMode", typeof(bool), typeof(TextInputExtensions), false,
            propertyChanged: (b, o, n) => ForwardToEffect(b, IsPrimitiveModeProperty, o, n));

        public static readonly BindableProperty NativePaddingProperty = BindableProperty.CreateAttached("NativePadding", typeof(Thickness), typeof(TextInputExtensions), default(Thickness),
            propertyChanged: (b, o, n) => ForwardToEffect(b, NativePaddingProperty, o, n));

        public static readonly BindableProperty IsPasswordVisibleProperty = BindableProperty.CreateAttached("IsPasswordVisible", typeof(bool), typeof(TextInputExtensions), false,
            propertyChanged: (b, o, n) => ForwardToEffect(b, IsPasswordVisibleProperty, o, n));

        /// <summary>
        /// No propertyChanged callback, so setting it never adds an effect and never forwards
        /// anything.
        /// </summary>
        public static readonly BindableProperty IsNativePaddingSupportedProperty = BindableProperty.CreateAttached("IsNativePaddingSupported", typeof(NativePaddingSupportMode), typeof(TextInputExtensions), NativePaddingSupportMode.Unknown);

        public static bool GetIsPrimitiveMode(BindableObject view) => (bool)view.GetValue(IsPrimitiveModeProperty);

        public static void SetIsPrimitiveMode(BindableObject view, bool value) => view.SetValue(IsPrimitiveModeProperty, value);

        public static Thickness GetNativePadding(BindableObject view) => (Thickness)view.GetValue(NativePaddingProperty);

        public static void SetNativePadding(BindableObject view, Thickness value) => view.SetValue(NativePaddingProperty, value);

        public static bool GetIsPasswordVisible(BindableObject view) => (bool)view.GetValue(IsPasswordVisibleProperty);

        public static void SetIsPasswordVisible(BindableObject view, bool value) => view.SetValue(IsPasswordVisibleProperty, value);

        public static NativePaddingSupportMode GetIsNativePaddingSupported(BindableObject view) => (NativePaddingSupportMode)view.GetValue(IsNativePaddingSupportedProperty);

        public static void SetIsNativePaddingSupported(BindableObject view, NativePaddingSupportMode value) => view.SetValue(IsNativePaddingSupportedProperty, value);

        /// <summary>
        /// Reuses the first TextInputEffect already in Effects and adds a new one only when none
        /// exists. The effect is in Effects before it receives the change.
        /// </summary>
        private static void ForwardToEffect(BindableObject bindable, BindableProperty property, object oldValue, object newValue)
        {
            if (bindable is Element element)
            {
                var effect = element.Effects.OfType<TextInputEffect>().FirstOrDefault();
                if (effect == null)
                {
                    effect = new TextInputEffect();
                    element.Effects.Add(effect);
                }

                // Setting a property to its current value raises no propertyChanged, so nothing is
                // forwarded. A newly added effect learns only about this one change and not about
                // properties still at their defaults.
                effect.RaiseBindablePropertyChanged(property, oldValue, newValue);
            }
        }
    }
}
