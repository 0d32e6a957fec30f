/*
 * Paints the attached view's background with a vertical two-color gradient taken from the matching
 * Forms GradientEffect in the element's Effects list. The drawable is built once, when the effect
 * attaches, and any failure is written to the console instead of being thrown.
 */
using System;
using System.Linq;
using Android.Graphics.Drawables;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using BaseTools.XamarinForms.UI.Effects;
using FormsGradientEffect = BaseTools.XamarinForms.UI.Effects.GradientEffect;

[assembly: ExportEffect(typeof(BaseTools.XamarinForms.Platform.UI.Effects.GradientEffect), "GradientEffect")]
namespace BaseTools.XamarinForms.Platform.UI.Effects
{
    public class GradientEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                // The first Forms effect of this type supplies the colors. When none is present,
                // the view is left unchanged.
                var gradientAttached = (FormsGradientEffect)Element.Effects.FirstOrDefault(i => i is FormsGradientEffect);

                if (gradientAttached != null)
                {
                    // Define el degradado del relleno
                    var startColor = gradientAttached.StartColor.ToAndroid().ToArgb();
                    var endColor = gradientAttached.EndColor.ToAndroid().ToArgb();

                    var gradientColors = new[] { startColor, endColor };
                    // TopBottom puts StartColor at the top edge and EndColor at the bottom edge.
                    var gradientDrawable = new GradientDrawable(GradientDrawable.Orientation.TopBottom, gradientColors);

                    // Establece la cadena del fondo el área de fondo de la vista
                    (Control ?? Container).SetBackground(gradientDrawable);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot set property on attached control. Error: " + ex.Message);
            }
        }

        protected override void OnDetached() { }
    }
}
