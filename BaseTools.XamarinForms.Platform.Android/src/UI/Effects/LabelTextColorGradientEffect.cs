/*
 * Fills a label's text with a vertical color gradient instead of a flat color. OnAttached copies
 * the colors and positions from the matching Forms effect. The shader is built each time Width or
 * Height changes, because the gradient spans the text view's measured height. The
 * ResolutionGroupName attribute below applies to every effect exported from this assembly.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using BaseTools.XamarinForms.UI.Effects;
using FormsLabelTextColorGradientEffect = BaseTools.XamarinForms.UI.Effects.LabelTextColorGradientEffect;

[assembly: ResolutionGroupName("BaseService")]
[assembly: ExportEffect(typeof(BaseTools.XamarinForms.Platform.UI.Effects.LabelTextColorGradientEffect), "LabelTextColorGradientEffect")]
namespace BaseTools.XamarinForms.Platform.UI.Effects
{
    public class LabelTextColorGradientEffect : PlatformEffect
    {
        protected int[] Colors { get; set; }
        protected float[] Positions { get; set; }

        protected override void OnAttached()
        {
            try
            {
                var gradientAttached = (FormsLabelTextColorGradientEffect)Element.Effects.FirstOrDefault(i => i is FormsLabelTextColorGradientEffect);

                if (gradientAttached == null) return;

                Colors = gradientAttached.Colors.Select(i => i.ToAndroid().ToArgb()).ToArray();
                // Positions are offsets from 0 to 1, and LinearGradient requires them to match
                // Colors in count.
                Positions = gradientAttached.Positions.Select(i => (float)i).ToArray();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot set property on attached control. Error: " + ex.Message);
            }
        }

        protected override void OnDetached() { }

        protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);

            if (args.PropertyName == VisualElement.WidthProperty.PropertyName ||
                args.PropertyName == VisualElement.HeightProperty.PropertyName)
            {
                UpdateGradient();
            }
        }

        private void UpdateGradient()
        {
            if (Control is TextView textView)
            {
                // The gradient runs from y 0 to the measured height. With two colors at 0 and 1
                // and a height of 60, the first color sits at the top and the second at y 60.
                // Clamp extends the edge colors beyond that range.
                LinearGradient gradient = new LinearGradient(0, 0, 0, textView.MeasuredHeight, 
                    Colors, Positions, Shader.TileMode.Clamp);
                textView.Paint.SetShader(gradient);
            }
        }
    }
}
