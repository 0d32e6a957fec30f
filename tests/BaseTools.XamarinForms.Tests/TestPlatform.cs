/*
 * Supplies the Xamarin.Forms platform services that loading XAML needs in a test process.
 * Main-thread work runs inline on the caller, sizes, colours and theme get fixed answers, and Init
 * installs the services once per process.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BaseTools.XamarinForms.Tests
{
    /// <summary>
    /// Test-only platform services so that XAML can be loaded without a device: everything runs on
    /// the calling thread.
    /// </summary>
    internal class TestPlatform : IPlatformServices
    {
        /// <summary>
        /// The Lazy makes the assignment to Device.PlatformServices happen once, even when several
        /// tests call Init.
        /// </summary>
        private static readonly Lazy<bool> Installed = new Lazy<bool>(() =>
        {
            Device.PlatformServices = new TestPlatform();
            return true;
        });

        public static void Init() => _ = Installed.Value;

        public bool IsInvokeRequired => false;

        public string RuntimePlatform => "Test";

        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        /// <summary>
        /// Runs the action at once on the calling thread, matching IsInvokeRequired being false.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>
        /// Services a test should never reach throw NotSupportedException, so a test that needs one
        /// fails at that call.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();

        /// <summary>
        /// Both hashes return the input unchanged.
        /// </summary>
        public string GetHash(string input) => input;

        public string GetMD5Hash(string input) => input;

        /// <summary>
        /// Every named font size is 14, whatever the size or element type.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }
}
