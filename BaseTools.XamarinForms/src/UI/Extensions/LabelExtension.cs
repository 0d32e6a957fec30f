/*
 * Attaches a letter-spacing value to any bindable object and hands it to a LetterSpacingEffect in
 * the element's Effects. Each change either updates the effect already there or, for a non-zero
 * value, adds one; objects that are not an Element only store the value.
 */
using System.Linq;
using BaseTools.XamarinForms.UI.Effects;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Extensions
{
    /// <summary>
    /// LetterSpacing on a Label, drawn by the platform's LetterSpacingEffect.
    /// </summary>
    public static class LabelExtension
    {
        public static readonly BindableProperty LetterSpacingProperty = BindableProperty.CreateAttached("LetterSpacing", typeof(double), typeof(LabelExtension), 0d,
            propertyChanged: OnLetterSpacingChanged);

        public static double GetLetterSpacing(BindableObject label) => (double)label.GetValue(LetterSpacingProperty);

        public static void SetLetterSpacing(BindableObject label, double value) => label.SetValue(LetterSpacingProperty, value);

        private static void OnLetterSpacingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Element element))
            {
                return;
            }

            // The boxed double is unboxed first and then narrowed to float, because casting the
            // boxed object straight to float would throw.
            var spacing = (float)(double)newValue;
            var effect = element.Effects.OfType<LetterSpacingEffect>().FirstOrDefault();
            // Setting the value back to 0 leaves an existing effect in place with spacing 0 rather
            // than removing it. With no effect yet, 0 adds nothing.
            if (effect != null)
            {
                effect.LetterSpacing = spacing;
            }
            else if (spacing != 0)
            {
                element.Effects.Add(new LetterSpacingEffect { LetterSpacing = spacing });
            }
        }
    }
}
