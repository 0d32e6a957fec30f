using Autofac;
using BaseTools.Core.DI;
using Elvinia.Tickets.Services;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Effects
{
    /// <summary>
    /// Brightness (0 to 1) on a page: while the page is shown the screen gets this brightness
    /// through IScreenBrightnessService, and it returns to the system default when the page goes.
    /// A negative value (the default) leaves the brightness alone; without a registered service the
    /// value is only stored.
    /// </summary>
    public static class ScreenBrightnessExtension
    {
        public static readonly BindableProperty BrightnessProperty = BindableProperty.CreateAttached("Brightness", typeof(double), typeof(ScreenBrightnessExtension), -1d,
            propertyChanged: OnBrightnessChanged);

        public static double GetBrightness(BindableObject page) => (double)page.GetValue(BrightnessProperty);

        public static void SetBrightness(BindableObject page, double value) => page.SetValue(BrightnessProperty, value);

        private static void OnBrightnessChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Page page))
            {
                return;
            }

            page.Appearing -= OnPageAppearing;
            page.Disappearing -= OnPageDisappearing;
            if ((double)newValue >= 0)
            {
                page.Appearing += OnPageAppearing;
                page.Disappearing += OnPageDisappearing;
            }
        }

        private static async void OnPageAppearing(object sender, System.EventArgs e)
        {
            var service = GetService();
            if (service != null)
            {
                await service.ApplyCustomBrightness(GetBrightness((Page)sender));
            }
        }

        private static async void OnPageDisappearing(object sender, System.EventArgs e)
        {
            var service = GetService();
            if (service != null)
            {
                await service.RestoreDefaultBrightness();
            }
        }

        private static IScreenBrightnessService GetService()
        {
            IScreenBrightnessService service = null;
            ServiceFactory.Instance?.Container?.TryResolve(out service);
            return service;
        }
    }
}
