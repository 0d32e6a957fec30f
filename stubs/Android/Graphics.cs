// Stand-in for the Android device/SDK surface (Android.Graphics, .Drawables, .Drawables.Shapes, Android.Animation):
// colours are real ARGB values; the device draws nothing, so drawables, paints and shaders keep what they are
// given and have no pixels (no intrinsic size, as a drawable without one reports -1).
using System.IO;
using System.Threading.Tasks;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(int r, int g, int b, int a)
        {
            _argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | b & 0xff;
        }

        public static Color Transparent => new Color(0);

        public static Color White => new Color(unchecked((int)0xffffffff));

        public static Color Gray => new Color(unchecked((int)0xff888888));

        public int ToArgb()
        {
            return _argb;
        }

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color(red, green, blue, alpha);
        }

        // #RRGGBB or #AARRGGBB.
        public static Color ParseColor(string colorString)
        {
            // Android also accepts colour names such as "red", and throws IllegalArgumentException
            // for a malformed string. This stub reads everything after the first character as hex,
            // so any length other than 7 characters is taken as a full ARGB value.
            var value = System.Convert.ToUInt32(colorString.Substring(1), 16);
            return new Color(unchecked((int)(colorString.Length == 7 ? 0xff000000 | value : value)));
        }

        public static int GetAlphaComponent(int color)
        {
            return (color >> 24) & 0xff;
        }

        public static int GetRedComponent(int color)
        {
            return (color >> 16) & 0xff;
        }

        public static int GetGreenComponent(int color)
        {
            return (color >> 8) & 0xff;
        }

        public static int GetBlueComponent(int color)
        {
            return color & 0xff;
        }

        public static implicit operator int(Color color)
        {
            return color._argb;
        }
    }

    // An image decoded from its encoded bytes; the device keeps the bytes, it never draws them.
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(byte[] data)
        {
            Data = data;
        }

        internal byte[] Data { get; }
    }

    public static class BitmapFactory
    {
        public static async Task<Bitmap> DecodeStreamAsync(Stream stream)
        {
            var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer);
            // Android returns null for bytes it cannot decode. This stub wraps any non-empty bytes
            // in a Bitmap.
            return buffer.Length == 0 ? null : new Bitmap(buffer.ToArray());
        }
    }

    public class Paint : Java.Lang.Object
    {
        private Shader _shader;

        public Color Color { get; set; }

        public Shader SetShader(Shader shader)
        {
            _shader = shader;
            return shader;
        }
    }

    public class Shader : Java.Lang.Object
    {
        public sealed class TileMode : Java.Lang.Object
        {
            private TileMode()
            {
            }

            public static TileMode Clamp { get; } = new TileMode();
        }
    }

    public class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, int[] colors, float[] positions, TileMode tile)
        {
        }
    }

    public sealed class RectF : Java.Lang.Object
    {
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    // A font family and style; the device has no font files, so any family name stands.
    public class Typeface : Java.Lang.Object
    {
        private Typeface(string familyName, TypefaceStyle style)
        {
            FamilyName = familyName;
            Style = style;
        }

        public string FamilyName { get; }

        public TypefaceStyle Style { get; }

        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            return new Typeface(familyName ?? "sans-serif", style);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        public void SetBounds(int left, int top, int right, int bottom)
        {
        }

        public void SetHotspot(float x, float y)
        {
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    /// <summary>
    /// On Android a BitmapDrawable reports its bitmap's width and height as its intrinsic size.
    /// This stub inherits -1 for both.
    /// </summary>
    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }

    public class GradientDrawable : Drawable
    {
        public GradientDrawable()
        {
        }

        public GradientDrawable(Orientation orientation, int[] colors)
        {
        }

        public void SetColor(int argb)
        {
        }

        public void SetColor(ColorStateList colorStateList)
        {
        }

        public void SetCornerRadius(float radius)
        {
        }

        public void SetStroke(int width, ColorStateList colorStateList)
        {
        }

        public void SetCornerRadii(float[] radii)
        {
        }

        public void SetStroke(int width, int color)
        {
        }

        public sealed class Orientation : Java.Lang.Object
        {
            private Orientation()
            {
            }

            public static Orientation TopBottom { get; } = new Orientation();
        }
    }

    public class RippleDrawable : Drawable
    {
        public RippleDrawable(ColorStateList color, Drawable content, Drawable mask)
        {
        }
    }

    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable(Shapes.Shape shape)
        {
        }

        public Paint Paint { get; } = new Paint();
    }

    public class StateListDrawable : Drawable
    {
        public void AddState(int[] stateSet, Drawable drawable)
        {
        }

        public void SetExitFadeDuration(int ms)
        {
        }
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public class Shape : Java.Lang.Object
    {
    }

    public class OvalShape : Shape
    {
    }

    public class RoundRectShape : Shape
    {
        public RoundRectShape(float[] outerRadii, RectF inset, float[] innerRadii)
        {
        }
    }
}

namespace Android.Animation
{
    public class StateListAnimator : Java.Lang.Object
    {
    }
}
