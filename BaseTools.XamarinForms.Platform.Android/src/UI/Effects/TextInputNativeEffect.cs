/*
 * Applies native Android behavior to an EditText for three text-input attached properties:
 * removing the background, setting padding, and showing or masking a password. The constructor
 * pairs each property with its handler through the base class. OnAttached stores the control and
 * tells the Forms side that native padding is supported.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TextAlignment = Android.Views.TextAlignment;
using BaseTools.XamarinForms.UI.Extensions;
using NView = Android.Views.View;
using BaseTools.XamarinForms.Platforms.UI;
using BaseTools.XamarinForms.UI.Effects;

[assembly: ExportEffect(typeof(BaseTools.XamarinForms.Platform.UI.Effects.TextInputNativeEffect), "TextInputNativeEffect")]
namespace BaseTools.XamarinForms.Platform.UI.Effects
{
    public class TextInputNativeEffect : NativeEffectBase<TextInputEffect>
    {
        EditText _nativeControl;
        /// <summary>
        /// Holds the background saved when primitive mode turns on, and restores it when the mode
        /// turns off.
        /// </summary>
        Drawable _oldBackground;

        public TextInputNativeEffect()
        {
            InvokeOnPropertyChanged(TextInputExtensions.IsPrimitiveModeProperty, ApplyPrimitiveMode);
            InvokeOnPropertyChanged(TextInputExtensions.NativePaddingProperty, ApplyNativePadding);
            InvokeOnPropertyChanged(TextInputExtensions.IsPasswordVisibleProperty, ApplyIsPasswordVisible);
        }

        protected override void OnAttached()
        {
            // Stored before the base attach, because the primitive mode and password handlers read
            // _nativeControl. The cast throws if the control is not an EditText.
            _nativeControl = (EditText)Control;
            TextInputExtensions.SetIsNativePaddingSupported(Element, NativePaddingSupportMode.Supported);
            base.OnAttached();
        }

        void ApplyPrimitiveMode(BindablePropertyChangedEventArgs args)
        {
            if ((bool)args.NewValue)
            {
                _oldBackground = _nativeControl.Background;
                _nativeControl.Background = null;
            }
            else
            {
                _nativeControl.Background = _oldBackground;
            }
        }

        void ApplyNativePadding(BindablePropertyChangedEventArgs args)
        {
            Thickness nativePadding = (Thickness)args.NewValue;
            // Converts each side from device-independent units to pixels and truncates, so 5 at
            // density 1.5 gives 7.5 and then 7.
            var left = (int)Context.ToPixels(nativePadding.Left);
            var right = (int)Context.ToPixels(nativePadding.Right);
            var top = (int)Context.ToPixels(nativePadding.Top);
            var bottom = (int)Context.ToPixels(nativePadding.Bottom);

            Control.SetPadding(left, top, right, bottom);
        }

        void ApplyIsPasswordVisible(BindablePropertyChangedEventArgs args)
        {
            var isVisible = (bool)args.NewValue;

            // The selection is read before the transformation method is swapped and set again
            // afterwards, so the caret stays in place.
            var selectionStart = _nativeControl.SelectionStart;
            var selectionEnd = _nativeControl.SelectionEnd;

            if(isVisible)
            {
                // SingleLineTransformationMethod shows the characters as typed while keeping the
                // text on one line.
                _nativeControl.TransformationMethod = new SingleLineTransformationMethod();
            }
            else
            {
                _nativeControl.TransformationMethod = new PasswordTransformationMethod();
            }

            _nativeControl.SetSelection(selectionStart, selectionEnd);
        }
    }
}
