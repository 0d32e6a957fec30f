// Stand-in for the Android platform of Xamarin.Forms (the package's Xamarin.Forms.Platform.Android assembly, which
// only an Android build has): Forms.Init loads the app's assemblies, puts headless platform services into
// Xamarin.Forms and registers their [assembly: ExportRenderer/ExportEffect/ResolutionGroupName/Dependency]
// attributes through Xamarin.Forms' own registrar; LoadApplication makes the app current and starts it, and the
// link of the activity's launch intent or of a new intent goes to the app. Nothing is
// rendered: pages and views live only as Xamarin.Forms elements (a WebView loads its page headlessly, WebViews.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        internal static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            var appAssembly = activity.GetType().Assembly;
            LoadReferences(appAssembly, new HashSet<string>());
            ResourceManager.Init(appAssembly);
            Device.PlatformServices = new AndroidPlatformServices(activity);
            Device.Info = new AndroidDeviceInfo(activity);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        // An installed app has all its assemblies loaded: load those that ship beside it.
        private static void LoadReferences(Assembly assembly, HashSet<string> seen)
        {
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                if (seen.Add(name.Name) && File.Exists(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")))
                {
                    LoadReferences(Assembly.Load(name), seen);
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target)
            : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        private Application _application;

        protected void LoadApplication(Application application)
        {
            _application = application;
            Application.Current = application;
            WebViews.Track(application);
            application.SendStart();

            // The page set on the window appears, and a page replaced there disappears, as when the
            // platform shows them.
            application.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    application.MainPage?.SendDisappearing();
            };
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    application.MainPage?.SendAppearing();
            };
            application.MainPage?.SendAppearing();

            CheckForAppLink(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        // An intent to view a link hands the link to the app.
        private void CheckForAppLink(Intent intent)
        {
            if (intent?.Action == Intent.ActionView && intent.Data != null)
                _application?.SendOnAppLinkRequestReceived(new Uri(intent.Data.ToString()));
        }
    }
}
