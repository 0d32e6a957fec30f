// Stand-in for the Android platform of Xamarin.Forms: colour, unit (dp to px at the device's density) and view
// helpers, drawable lookup in the app's Resource.Drawable class (the headless app ships no drawables, so names
// resolve to 0) and image loading from files.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self)
        {
            return new AColor((int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255), (int)(self.A * 255));
        }

        public static AColor ToAndroid(this Color self, Color defaultColor)
        {
            return self.IsDefault ? defaultColor.ToAndroid() : self.ToAndroid();
        }
    }

    public static class ContextExtensions
    {
        public static float ToPixels(this Context self, double dp)
        {
            return (float)(dp * self.Resources.DisplayMetrics.Density);
        }

        public static double FromPixels(this Context self, double pixels)
        {
            return pixels / self.Resources.DisplayMetrics.Density;
        }
    }

    public static class ViewExtensions
    {
        public static void SetBackground(this AView view, Drawable drawable)
        {
            view.Background = drawable;
        }
    }

    public static class ResourceManager
    {
        private static Type _drawableClass;

        internal static void Init(Assembly appAssembly)
        {
            _drawableClass = appAssembly.GetTypes().FirstOrDefault(t => t.Name == "Drawable" && t.DeclaringType?.Name == "Resource");
        }

        public static int GetDrawableByName(string name)
        {
            var field = name == null ? null : _drawableClass?.GetField(Path.GetFileNameWithoutExtension(name), BindingFlags.Public | BindingFlags.Static);
            return field == null ? 0 : (int)field.GetValue(null);
        }

        // A drawable resource keeps no pixels on the headless device.
        public static Drawable GetDrawable(Context context, string name)
        {
            return GetDrawableByName(name) == 0 ? null : new Drawable();
        }
    }

    // Loads a FileImageSource that names a file; the headless app has no drawable resources to load by name.
    public sealed class FileImageSourceHandler
    {
        public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
        {
            var file = (imagesource as FileImageSource)?.File;
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return null;
            }
            using (var stream = File.OpenRead(file))
            {
                return await BitmapFactory.DecodeStreamAsync(stream);
            }
        }
    }
}
