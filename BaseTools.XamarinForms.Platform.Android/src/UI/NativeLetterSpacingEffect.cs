/*
 * Android side of letter spacing. When attached, it finds the first LetterSpacingEffect on the
 * element, listens for LetterSpacingChanged and writes the value to the native TextView. Nothing
 * happens when the element has no such effect, when the control is not a TextView, or when the
 * device runs an API level below 21.
 */
using Android.OS;
using Android.Text;
using BaseTools.XamarinForms.UI.Effects;
using BaseTools.XamarinForms.UI.Extensions;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(BaseTools.XamarinForms.Platform.UI.NativeLetterSpacingEffect), "NativeLetterSpacingEffect")]
namespace BaseTools.XamarinForms.Platform.UI
{
    public class NativeLetterSpacingEffect : PlatformEffect
    {
        LetterSpacingEffect _effect;

        protected override void OnAttached()
        {
            _effect = (LetterSpacingEffect)Element.Effects.FirstOrDefault(i => i is LetterSpacingEffect);
            if (_effect != null)
            {
                _effect.LetterSpacingChanged += OnLetterSpacingChanged;
            }

            ApplyOnNativeControl();
        }

        /// <summary>
        /// Only the subscription is removed; the spacing already set on the TextView stays in
        /// place.
        /// </summary>
        protected override void OnDetached()
        {
            if (_effect != null)
            {
                _effect.LetterSpacingChanged -= OnLetterSpacingChanged;
                _effect = null;
            }
        }

        void OnLetterSpacingChanged(object sender, EventArgs e)
        {
            ApplyOnNativeControl();
        }

        void ApplyOnNativeControl()
        {
            if (_effect == null)
                return;

            float lettering = _effect.LetterSpacing;
            
            // LetterSpacing работает только на 21+ версиях.
            if ((int)global::Android.OS.BuildVersionCodes.Lollipop <= (int)Build.VERSION.SdkInt)
            {
                var textView = this.Control as global::Android.Widget.TextView;
                if (textView != null)
                {
                    // Android letter spacing is measured in ems, and the value is divided by 10
                    // first, so a LetterSpacing of 2 becomes 0.2 em.
                    textView.LetterSpacing = lettering / 10;
                }
            }
        }
    }
}
