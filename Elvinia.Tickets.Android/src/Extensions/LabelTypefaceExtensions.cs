/*
 * Builds an Android Typeface from a Label's font family and its bold and italic flags, mapping
 * both flags to BoldItalic and neither to Normal.
 */
using Android.Graphics;
using Xamarin.Forms;

namespace Elvinia.Tickets.Extensions
{
    public static class LabelTypefaceExtensions
    {
        public static Typeface ToTypeface(this Label label)
        {
            var bold = label.FontAttributes.HasFlag(FontAttributes.Bold);
            var italic = label.FontAttributes.HasFlag(FontAttributes.Italic);
            var style = bold && italic ? TypefaceStyle.BoldItalic : bold ? TypefaceStyle.Bold : italic ? TypefaceStyle.Italic : TypefaceStyle.Normal;
            return Typeface.Create(label.FontFamily, style);
        }
    }
}
