/*
 * Autofac module that registers the Android implementations of shared services. Localization,
 * control position lookup and main-thread access are registered as single instances, and the touch
 * listener is registered so that each resolve gets its own.
 */
using Autofac;
using Autofac.Core;
using BaseTools.Core.Services;
using BaseTools.XamarinForms.Platform.Services;
using BaseTools.XamarinForms.Platform.UI;
using BaseTools.XamarinForms.Platform.UI.Touch;
using BaseTools.XamarinForms.UI.Extensions;
using BaseTools.XamarinForms.UI.Interactivity;

namespace BaseTools.XamarinForms.Platform.Bootstrapping
{
    public class BaseToolsPlatformBootstrapper : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<Localize>()
                .As<ILocalize>()
                .SingleInstance();

            builder.RegisterType<ControlPositionProvider>()
                .As<ControlPositionProviderBase>()
                .SingleInstance();

            builder.RegisterType<MainThreadService>()
                .As<BaseTools.Core.Threading.IMainThreadService>()
                .SingleInstance();

            // There is no SingleInstance here, so Autofac's default creates a new listener for
            // each resolve. Each one keeps its own tracker and gesture detector for a single
            // element.
            builder.RegisterType<AndroidTouchListener>()
                .As<TouchListenerBase>();
        }
    }
}
