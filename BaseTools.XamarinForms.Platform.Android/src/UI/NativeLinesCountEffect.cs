/*
 * Android side of the line limit. When attached, it finds the first LinesCountEffect on the
 * element, listens for LinesCountChanged and applies LinesCount as the native TextView's maximum
 * line count. Controls that are not TextViews are left alone, and detaching removes only the
 * subscription.
 */
using Android.Widget;
using BaseTools.XamarinForms.UI.Effects;
using BaseTools.XamarinForms.UI.Extensions;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(BaseTools.XamarinForms.Platform.UI.NativeLinesCountEffect), "NativeLinesCountEffect")]
namespace BaseTools.XamarinForms.Platform.UI
{
    public class NativeLinesCountEffect : PlatformEffect
    {
        LinesCountEffect _effect;

        protected override void OnAttached()
        {
            _effect = (LinesCountEffect)Element.Effects.FirstOrDefault(i => i is LinesCountEffect);
            if (_effect != null)
            {
                _effect.LinesCountChanged += OnLinesCountChanged;
            }

            ApplyOnNativeControl();
        }

        protected override void OnDetached()
        {
            if (_effect != null)
            {
                _effect.LinesCountChanged -= OnLinesCountChanged;
                _effect = null;
            }
        }

        void OnLinesCountChanged(object sender, EventArgs e)
        {
            ApplyOnNativeControl();
        }

        void ApplyOnNativeControl()
        {
            if (_effect == null)
                return;

            int lines = _effect.LinesCount;

            var textView = this.Control as TextView;
            if (textView != null)
            {
                // Single-line mode is turned off first and the limit is set afterwards, so the
                // limit is the last value applied and a count above one can take effect.
                textView.SetSingleLine(false);
                textView.SetMaxLines(lines);
            }
        }
    }
}
