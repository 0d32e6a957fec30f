/*
 * Entry activity that starts Forms and the plugins, measures the screen for App, builds the
 * Autofac container from five modules and only then loads App. Order matters: App's static sizes
 * and ServiceFactory.Instance are set before LoadApplication. The resource manager needs a service
 * resolved from the finished container. The activity also handles view intents for https links
 * under a fixed path.
 */
using Acr.UserDialogs;
using AdvancedTimerPlugin;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Autofac;
using BaseTools.Core.DI;
using BaseTools.XamarinForms.Platform.Bootstrapping;
using Elvinia.Tickets.Bootstrapping;
using Elvinia.Tickets.Data.Bootstrapping;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Elvinia.Tickets
{
    [Activity(Label = "Elvinia Tickets", Theme = "@style/MainTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataHost = "app.moviehall.example", DataPathPrefix = "/deeplinks")]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            AdvancedTimerManagerPlatform.Init(this);
            Plugin.PushNotification.CrossPushNotification.Current.NotificationHandler = new Handlers.PushNotificationHandler();

            // App reads these once, while it is constructed.
            var metrics = Resources.DisplayMetrics;
            var statusBarId = Resources.GetIdentifier("status_bar_height", "dimen", "android");
            // Android reports pixels, and dividing by Density gives device-independent units: 72
            // px at density 3 is 24. A missing resource id (0) gives a height of 0.
            App.StatusBarHeight = statusBarId > 0 ? Resources.GetDimensionPixelSize(statusBarId) / metrics.Density : 0;
            App.DeviceWidth = metrics.WidthPixels / metrics.Density;
            App.DeviceHeight = metrics.HeightPixels / metrics.Density;
            App.SafeAreaPadding = new Thickness(0);

            var builder = new ContainerBuilder();
            builder.RegisterModule<BaseToolsPlatformBootstrapper>();
            builder.RegisterModule<DataBootstrappingModule>();
            builder.RegisterModule<ViewModelsModule>();
            builder.RegisterModule<ServicesModule>();
            builder.RegisterModule<AndroidServicesModule>();
            // The container is built only after every module is registered, and it is published
            // through the static ServiceFactory.Instance.
            ServiceFactory.Instance = new ServiceFactory(builder.Build());
            UserDialogs.Instance = ServiceFactory.Instance.Resolve<IUserDialogs>();
            // Created only after the container exists, because its ILocalize is resolved from it.
            new BaseTools.Core.Services.GlobalResourceManager(ServiceFactory.Instance.Resolve<BaseTools.Core.Services.ILocalize>()) { DefaultResourceManager = Tickets.Resources.StringResources.ResourceManager };

            LoadApplication(new App());
        }
    }
}
