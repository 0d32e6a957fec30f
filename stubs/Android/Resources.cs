// Stand-in for the Android device/SDK surface (Android.Content.Res, Android.Util, Android.Resource): the device's
// display (720x1280 px at density 2, i.e. 360x640 dp, portrait, font scale 1, a 24 dp status bar, its only
// system resource) and a theme that defines none of the attributes asked of it, so styled attributes give the
// caller's defaults.
namespace Android
{
    public static class Resource
    {
        public static class Attribute
        {
            public const int StateFocused = 0x0101009c;
            public const int StateEnabled = 0x0101009e;
            public const int StatePressed = 0x010100a7;
            public const int SelectableItemBackground = 0x0101030e;
            public const int ColorControlHighlight = 0x0101042c;
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2f;

        public float ScaledDensity { get; set; } = 2f;

        public int WidthPixels { get; set; } = 720;

        public int HeightPixels { get; set; } = 1280;
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
        Square = 3
    }

    public class Configuration : Java.Lang.Object
    {
        public Configuration()
        {
        }

        public Configuration(Configuration o)
        {
            FontScale = o.FontScale;
            Orientation = o.Orientation;
            SmallestScreenWidthDp = o.SmallestScreenWidthDp;
        }

        public float FontScale { get; set; } = 1f;

        public Orientation Orientation { get; set; } = Orientation.Portrait;

        public int SmallestScreenWidthDp { get; set; } = 360;
    }

    public class Resources : Java.Lang.Object
    {
        private const int StatusBarHeightId = 0x01050000;

        internal Resources(Configuration configuration = null)
        {
            Configuration = configuration == null ? new Configuration() : new Configuration(configuration);
        }

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public Configuration Configuration { get; private set; }

        public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics)
        {
            Configuration = new Configuration(config);
            // Only the two densities are taken from metrics, and WidthPixels and HeightPixels keep
            // their values; Android copies the whole DisplayMetrics.
            if (metrics != null)
            {
                DisplayMetrics.Density = metrics.Density;
                DisplayMetrics.ScaledDensity = metrics.ScaledDensity;
            }
        }

        // 0 for a resource the device does not have, as on Android.
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            return name == "status_bar_height" && defType == "dimen" && defPackage == "android" ? StatusBarHeightId : 0;
        }

        public int GetDimensionPixelSize(int id)
        {
            if (id != StatusBarHeightId)
            {
                throw new NotFoundException();
            }
            // Truncates 24 × Density toward zero, so density 1.33 gives 31 (from 31.92); Android's
            // getDimensionPixelSize rounds and would give 32.
            return (int)(24 * DisplayMetrics.Density);
        }

        public class NotFoundException : Java.Lang.Exception
        {
        }

        public class Theme : Java.Lang.Object
        {
            internal Theme()
            {
            }

            public TypedArray ObtainStyledAttributes(int[] attrs)
            {
                return new TypedArray();
            }
        }
    }

    public class TypedArray : Java.Lang.Object
    {
        internal TypedArray()
        {
        }

        public Android.Graphics.Color GetColor(int index, int defValue)
        {
            return new Android.Graphics.Color(defValue);
        }

        public int GetResourceId(int index, int defValue)
        {
            return defValue;
        }

        public void Recycle()
        {
        }
    }

    // A state list keeps its default colour (the last one); the device draws no states.
    public class ColorStateList : Java.Lang.Object
    {
        private ColorStateList(int defaultColor)
        {
            DefaultColor = defaultColor;
        }

        public ColorStateList(int[][] states, int[] colors)
        {
            DefaultColor = colors.Length == 0 ? 0 : colors[colors.Length - 1];
        }

        public int DefaultColor { get; }

        public static ColorStateList ValueOf(int color)
        {
            return new ColorStateList(color);
        }
    }
}
