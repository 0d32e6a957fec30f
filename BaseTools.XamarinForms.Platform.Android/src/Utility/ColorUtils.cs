/*
 * Shifts an Android color's brightness by a fraction while keeping its alpha. It lightens when the
 * per-component check in CanLighten passes and darkens otherwise. Both directions scale each of
 * red, green and blue by the same fraction of its own value and clamp the result to the range 0 to
 * 255.
 */
using Android.Graphics;
using System;
using System.Linq;

namespace BaseTools.XamarinForms.Platform.Utility
{
    public static class ColorUtils
    {
        /// <summary>
        /// The fraction is relative to each component's value. With 0.2, a component of 100 becomes
        /// 120 when lightened or 80 when darkened, while a component of 0 stays 0 either way.
        /// </summary>
        public static Color LightenOrDarken(int color, double fraction)
        {
            return CanLighten(color, fraction) ? Lighten(color, fraction) : Darken(color, fraction);
        }

        static Color Lighten(int color, double fraction)
        {
            var red = Android.Graphics.Color.GetRedComponent(color);
            var green = Android.Graphics.Color.GetGreenComponent(color);
            var blue = Android.Graphics.Color.GetBlueComponent(color);
            red = LightenColor(red, fraction);
            green = LightenColor(green, fraction);
            blue = LightenColor(blue, fraction);

            return Android.Graphics.Color.Argb(Android.Graphics.Color.GetAlphaComponent(color), red, green, blue);
        }

        static Color Darken(int color, double fraction)
        {
            var red = Android.Graphics.Color.GetRedComponent(color);
            var green = Android.Graphics.Color.GetGreenComponent(color);
            var blue = Android.Graphics.Color.GetBlueComponent(color);
            red = DarkenColor(red, fraction);
            green = DarkenColor(green, fraction);
            blue = DarkenColor(blue, fraction);

            return Android.Graphics.Color.Argb(Android.Graphics.Color.GetAlphaComponent(color), red, green, blue);
        }

        static bool CanLighten(int color, double fraction)
        {
            var red = Android.Graphics.Color.GetRedComponent(color);
            var green = Android.Graphics.Color.GetGreenComponent(color);
            var blue = Android.Graphics.Color.GetBlueComponent(color);
            // All three components must pass; if any one fails, the caller darkens the whole color
            // instead.
            return CanLightenComponent(red, fraction) && CanLightenComponent(green, fraction)
                                                        && CanLightenComponent(blue, fraction);
        }

        static bool CanLightenComponent(int colorComponent, double fraction)
        {
            var red = Android.Graphics.Color.GetRedComponent(colorComponent);
            var green = Android.Graphics.Color.GetGreenComponent(colorComponent);
            var blue = Android.Graphics.Color.GetBlueComponent(colorComponent);
            return (red + (red * fraction)) < 255 && (green + (green * fraction)) < 255 && (blue + (blue * fraction)) < 255;
        }

        static int DarkenColor(int color, double fraction)
        {
            // The subtraction reaches zero at a fraction of 1 and would go negative above it,
            // hence the clamp at 0. The cast truncates, so 101 at 0.25 gives 75.75, stored as 75.
            return (int)Math.Max(color - (color * fraction), 0);
        }

        static int LightenColor(int color, double fraction)
        {
            // Clamped at 255 so large fractions stay inside a channel's range; 200 at 0.5 gives
            // 300, stored as 255.
            return (int)Math.Min(color + (color * fraction), 255.0);
        }
    }
}
