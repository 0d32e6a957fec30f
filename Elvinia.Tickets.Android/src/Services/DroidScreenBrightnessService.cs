/*
 * Reads and sets the brightness override on the current activity's window. Changes run on the main
 * thread and do nothing when no activity is present.
 */
using System.Threading.Tasks;
using Android.Views;
using Plugin.CurrentActivity;
using Xamarin.Forms;

namespace Elvinia.Tickets.Services
{
    public class DroidScreenBrightnessService : IScreenBrightnessService
    {
        public double? CurrentBrightness
        {
            get
            {
                var brightness = CrossCurrentActivity.Current.Activity?.Window.Attributes.ScreenBrightness;
                // A negative value (the no-override state) and a missing activity both give null.
                return brightness >= 0 ? brightness : null;
            }
        }

        public Task ApplyCustomBrightness(double? value)
        {
            return SetBrightness(value.HasValue ? (float)value.Value : WindowManagerLayoutParams.BrightnessOverrideNone);
        }

        public Task RestoreDefaultBrightness()
        {
            return SetBrightness(WindowManagerLayoutParams.BrightnessOverrideNone);
        }

        private static Task SetBrightness(float brightness)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                var window = CrossCurrentActivity.Current.Activity?.Window;
                if (window == null)
                    return;
                // Attributes is read, changed and assigned back, because changing the returned
                // object alone does not reach the window.
                var attributes = window.Attributes;
                attributes.ScreenBrightness = brightness;
                window.Attributes = attributes;
            });
        }
    }
}
