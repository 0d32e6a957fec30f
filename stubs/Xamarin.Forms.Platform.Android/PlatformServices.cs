// Stand-in for the Android platform of Xamarin.Forms: the platform services Forms.Init hands to Xamarin.Forms.
// Main-thread work, timers and the animation ticker go through the device's main thread (Android.StandIn.MainThread,
// which the host pumps); the screen is the device's display; nothing is rendered, so no view has a native size.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();

        private readonly Context _context;

        public AndroidPlatformServices(Context context)
        {
            _context = context;
        }

        public bool IsInvokeRequired => !MainThread.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here; Xamarin.Forms on Android reports Dark when the system's night mode is
        /// on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            MainThread.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new AndroidTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        // Sizes in sp, as the device's text appearances give them.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Large:
                    return 18;
                case NamedSize.Body:
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Header:
                    return 96;
                default:
                    return 14;
            }
        }

        // The device's theme defines no named colours.
        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync(cancellationToken) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // Roots the store at a files folder named by package under the temp path;
            // Xamarin.Forms wraps .NET isolated storage instead.
            return new IsolatedStorageFile(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), _context.PackageName, "files")).FullName);
        }

        public void OpenUriAction(Uri uri)
        {
            _context.StartActivity(new Intent().SetAction(Intent.ActionView).SetData(global::Android.Net.Uri.Parse(uri.AbsoluteUri)).SetFlags(ActivityFlags.NewTask));
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            MainThread.PostDelayed(() =>
            {
                if (callback())
                {
                    StartTimer(interval, callback);
                }
            }, interval);
        }

        public void QuitApplication()
        {
            (_context as Activity)?.Finish();
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Always Size.Zero here; Xamarin.Forms on Android measures the element's native
            // renderer view.
            return new SizeRequest(Size.Zero);
        }
    }

    // Animation frames every 16 ms on the main thread while an animation runs.
    internal class AndroidTicker : Ticker
    {
        /// <summary>
        /// A fixed 16 ms delay here; Xamarin.Forms drives frames from an Android ValueAnimator
        /// instead.
        /// </summary>
        private static readonly TimeSpan Frame = TimeSpan.FromMilliseconds(16);

        private int _generation;

        protected override void EnableTimer()
        {
            var generation = ++_generation;
            Action tick = null;
            tick = () =>
            {
                if (generation == _generation)
                {
                    SendSignals(-1);
                    MainThread.PostDelayed(tick, Frame);
                }
            };
            MainThread.PostDelayed(tick, Frame);
        }

        protected override void DisableTimer()
        {
            _generation++;
        }
    }

    internal class AndroidDeviceInfo : DeviceInfo
    {
        private readonly DisplayMetrics _metrics;

        public AndroidDeviceInfo(Context context)
        {
            _metrics = context.Resources.DisplayMetrics;
            // Stays Portrait here; Xamarin.Forms updates it as the device's configuration changes.
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(_metrics.WidthPixels, _metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(_metrics.WidthPixels / _metrics.Density, _metrics.HeightPixels / _metrics.Density);

        public override double ScalingFactor => _metrics.Density;
    }

    // The app's private files folder.
    internal class IsolatedStorageFile : IIsolatedStorageFile
    {
        private readonly string _root;

        public IsolatedStorageFile(string root)
        {
            _root = root;
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Path.Combine(_root, path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Path.Combine(_root, path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Path.Combine(_root, path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(_root, path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return Task.FromResult<Stream>(new FileStream(Path.Combine(_root, path), mode, access));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Path.Combine(_root, path), mode, access, share));
        }
    }

    // Application.SystemResources: the Device.Styles text styles, sized as the device's text appearances.
    internal class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = TextStyle(24),
                [Device.Styles.SubtitleStyleKey] = TextStyle(16),
                [Device.Styles.BodyStyleKey] = TextStyle(14),
                [Device.Styles.CaptionStyleKey] = TextStyle(12),
                [Device.Styles.ListItemTextStyleKey] = TextStyle(16),
                [Device.Styles.ListItemDetailTextStyleKey] = TextStyle(14)
            };
        }

        private static Style TextStyle(double fontSize)
        {
            return new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
        }
    }
}
