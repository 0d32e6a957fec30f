/*
 * Holds two font helpers. One cancels the system font scale on a context; the other turns a
 * Xamarin.Forms font family value into an Android Typeface, creates it through one shared Label
 * and caches it for later calls.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Elvinia.Tickets.Extensions;
using OnPlatformFontFamily = Xamarin.Forms.OnPlatform<string>;
using Xamarin.Forms;

namespace Elvinia.Tickets.Helpers
{
    public static class FontHelper
    {
        private static readonly Label Label = new Label();
        private static readonly Dictionary<object, Typeface> CachedTypefaces = new Dictionary<object, Typeface>();

        public static Android.Content.Context AdjustFontScale(Android.Content.Context context, Android.Content.Res.Configuration configuration)
        {
            var resultContext = context;
            // Acts only when the scale differs from 1; at a scale of 1 the original context is
            // returned unchanged.
            if (Math.Abs(configuration.FontScale - 1f) > float.Epsilon)
            {
                var metrics = context.Resources.DisplayMetrics;
                context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>().DefaultDisplay.GetMetrics(metrics);
                // Setting the scaled density equal to the density makes sp units come out the same
                // size as dp.
                metrics.ScaledDensity = 1f * metrics.Density;

                var configurationCopy = new Android.Content.Res.Configuration(configuration)
                {
                    FontScale = 1f
                };
                // Below API level 25 the existing resources are updated in place. From level 25
                // on, a new context built with the copied configuration is returned, so callers
                // must use the return value.
                if ((int)Android.OS.Build.VERSION.SdkInt < 25)
                {
                    context.Resources.UpdateConfiguration(configurationCopy, metrics);
                }
                else
                {
                    resultContext = context.CreateConfigurationContext(configurationCopy);
                }
            }

            return resultContext;
        }

        public static Typeface CreateFont(object fontFamily)
        {
            // The key is the original fontFamily object, so a string and an OnPlatform value with
            // the same text are stored as separate entries.
            if (CachedTypefaces.TryGetValue(fontFamily, out var result))
                return result;

            var fontFamilyString = fontFamily as string;
            if (fontFamilyString == null)
            {
                // The implicit conversion of OnPlatform yields the string for the current
                // platform.
                if (fontFamily is OnPlatformFontFamily onPlatformFontFamily)
                    fontFamilyString = onPlatformFontFamily;
            }

            Label.FontFamily = fontFamilyString;

            result = Label.ToTypeface();

            CachedTypefaces[fontFamily] = result;

            return result;
        }
    }
}
