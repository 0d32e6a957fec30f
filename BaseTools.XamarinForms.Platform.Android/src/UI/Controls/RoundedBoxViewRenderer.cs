/*
 * Draws a rounded box on Android by giving the native view one GradientDrawable background whose
 * fill color, corner radii and stroke follow the Forms element. OnElementChanged applies all
 * three, and OnElementPropertyChanged reapplies only the part whose property changed.
 * UpdateBackgroundColor must run first, because UpdateCornerRadius and UpdateStroke only change
 * the drawable they find in Background, and they do nothing if it is not a GradientDrawable.
 * Dispose releases the drawable and detaches the renderer from its element.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Java.Lang;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using BaseTools.XamarinForms.Platform.Rendering;
using BaseTools.XamarinForms.UI.Controls;
using Color = Xamarin.Forms.Color;
using View = Android.Views.View;

namespace BaseTools.XamarinForms.Platform.UI.Controls
{
    public class RoundedBoxViewRenderer : VisualElementRenderer<RoundedBoxView>
    {
        /// <summary>
        /// Guards Dispose so the cleanup runs only once, even if Dispose is called again.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// A single drawable is reused across color updates, so the radii and stroke already set on
        /// it stay in place when only the color changes.
        /// </summary>
        private GradientDrawable _backgroundDrawable;

        public RoundedBoxViewRenderer(Context context)
            : base(context)
        {
            // Stops the base renderer from creating renderers for child elements, since the box
            // has none.
            AutoPackage = false;
        }

        [System.Obsolete("This constructor is obsolete as of version 2.5. Please use BoxRenderer(Context) instead.")]
        public RoundedBoxViewRenderer()
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<RoundedBoxView> e)
        {
            base.OnElementChanged(e);

            // Color must come first because it creates and installs the drawable that the next two
            // calls look up through Background.
            UpdateBackgroundColor();
            UpdateCornerRadius();
            UpdateStroke();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == BoxView.ColorProperty.PropertyName || e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                UpdateBackgroundColor();
            }
            else if (e.PropertyName == BoxView.CornerRadiusProperty.PropertyName)
            {
                // Update Cornerradius
                UpdateCornerRadius();
            }
            else if (e.PropertyName == RoundedBoxView.StrokeColorProperty.PropertyName ||
              e.PropertyName == RoundedBoxView.StrokeThicknessProperty.PropertyName)
            {
                // Actualizar trazo
                UpdateStroke();
            }
        }

        protected override void UpdateBackgroundColor()
        {
            Color bgColor = Element.Color;

            // Recuerda el dibujable para evitar que se desperdicie una asignación si se usa VisualElement.BackgroundProperty
            if (_backgroundDrawable == null)
            {
                _backgroundDrawable = new GradientDrawable();
            }

            // Color wins unless it is Default. Otherwise BackgroundColor is used, and a Default
            // BackgroundColor becomes Transparent. For example, Color Default with BackgroundColor
            // Red fills red.
            _backgroundDrawable.SetColor((int)(bgColor != Color.Default ? bgColor.ToAndroid() : Element.BackgroundColor.ToAndroid(Color.Transparent)));
            this.SetBackground(_backgroundDrawable);
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            if (disposing)
            {
                if (_backgroundDrawable != null)
                {
                    _backgroundDrawable.Dispose();
                    _backgroundDrawable = null;
                }
                if (Element != null)
                {
                    Element.PropertyChanged -= OnElementPropertyChanged;
                    // Clears the renderer link only while the element still points at this
                    // renderer, so a replacement renderer registered later stays attached.
                    if (Xamarin.Forms.Platform.Android.Platform.GetRenderer(Element) == this)
                    {
                        Element.ClearValue(ViewRenderingHelper.RendererProperty);
                    }
                }
            }

            base.Dispose(disposing);
        }

        private void UpdateStroke()
        {
            // Ignorar si elementeColor no se ha configurado
            if (Element.StrokeColor == Color.Transparent || Element.StrokeColor == Color.Default)
            {
                // A Transparent or Default stroke color leaves the drawable as it is.
                return;
            }

            // Obtener el colorea android.graphics.Color
            var strokeColor = Element.StrokeColor.ToAndroid();

            // Sacar grosor y convertirlo a Threashold
            var strokeThickness = (int)Context.ToPixels(Element.StrokeThickness);

            // Conversión del fondo a GradientDrawable
            var backgroundDrawable = Background as GradientDrawable;

            // Actualizar
            if (backgroundDrawable != null)
            {
                // Thickness is in device-independent units, and the int cast truncates, so 1.5 at
                // density 2.625 gives 3.9375 and then 3 pixels.
                backgroundDrawable.SetStroke(strokeThickness, strokeColor);
            }
        }

        private void UpdateCornerRadius()
        {
            var corners = Element.CornerRadius;

            // Conversión del fondo a GradientDrawable
            var backgroundDrawable = Background as GradientDrawable;

            // Actualizar
            if (backgroundDrawable != null)
            {
                // Converts each radius from device-independent units to pixels, so a radius of 10
                // at density 3 becomes 30.
                corners = new CornerRadius(
                    topLeft: Context.ToPixels(corners.TopLeft),
                    topRight: Context.ToPixels(corners.TopRight),
                    bottomLeft: Context.ToPixels(corners.BottomLeft),
                    bottomRight: Context.ToPixels(corners.BottomRight));

                // SetCornerRadii takes eight values, an x and a y radius per corner, clockwise
                // from top left, so bottom right comes before bottom left. Equal pairs give
                // circular corners.
                var values = new float[]
                {
                    // Top left
                    (float)corners.TopLeft, (float)corners.TopLeft,

                    // Top right
                    (float)corners.TopRight, (float)corners.TopRight,

                    // Bottom right
                    (float)corners.BottomRight, (float)corners.BottomRight,

                    // Bottom left
                    (float)corners.BottomLeft, (float)corners.BottomLeft
                };

                backgroundDrawable.SetCornerRadii(values);
            }
        }
    }
}
