// Stand-in for the Android device/SDK surface (Android.Content.Res, Android.Util, Android.Resource): the device's
// display (720x1280 px at density 2, i.e. 360x640 dp) and a theme that defines none of the attributes asked of it,
// so styled attributes give the caller's defaults.
namespace Android
{
    public static class Resource
    {
        public static class Attribute
        {
            public const int StateFocused = 0x0101009c;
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

        public int WidthPixels { get; set; } = 720;

        public int HeightPixels { get; set; } = 1280;
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal Resources()
        {
        }

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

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

    public class ColorStateList : Java.Lang.Object
    {
        private ColorStateList(int defaultColor)
        {
            DefaultColor = defaultColor;
        }

        public int DefaultColor { get; }

        public static ColorStateList ValueOf(int color)
        {
            return new ColorStateList(color);
        }
    }
}
