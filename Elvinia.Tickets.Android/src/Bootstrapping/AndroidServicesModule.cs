/*
 * Autofac module that binds the Android implementations of the app's service interfaces. Most are
 * single instances. The snackbar and analytics services can also be resolved as their concrete
 * types, and one DroidUserDialogs instance serves both IUserDialogs and IExtendedUserDialogs. The
 * screenshot utility is created anew on each resolve.
 */
using Acr.UserDialogs;
using Autofac;
using Elvinia.Tickets.Services;

namespace Elvinia.Tickets.Bootstrapping
{
    public class AndroidServicesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<DroidSharingService>().As<ISharingService>().SingleInstance();
            builder.RegisterType<DroidSnackbarService>().As<ISnackbarService>().AsSelf().SingleInstance();
            builder.RegisterType<DroidDeviceService>().As<IDeviceService>().SingleInstance();
            builder.RegisterType<DroidApplicationInfoService>().As<IApplicationInfoService>().SingleInstance();
            builder.RegisterType<DroidFileService>().As<IFileService>().SingleInstance();
            builder.RegisterType<DroidFirebaseAnalyticsService>().As<IFirebaseAnalyticsService>().AsSelf().SingleInstance();
            builder.RegisterType<DroidVideoPlayerService>().As<IVideoPlayerService>().SingleInstance();
            builder.RegisterType<DroidAppleSignInService>().As<IAppleSignInService>().SingleInstance();
            builder.RegisterType<DroidScreenBrightnessService>().As<IScreenBrightnessService>().SingleInstance();
            builder.RegisterType<DroidUserDialogs>().As<IUserDialogs>().As<IExtendedUserDialogs>().SingleInstance();
            builder.RegisterType<DroidViewScreenshotUtility>().As<ViewScreenshotUtility>();
            // The file system is taken from the library's own static instance instead of being
            // constructed by the container.
            builder.Register(context => XamStorage.FileSystem.Current).As<XamStorage.IFileSystem>().SingleInstance();
        }
    }
}
