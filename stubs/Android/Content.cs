// Stand-in for the Android device/SDK surface (Android.Content, Android.Content.PM, Android.Net, Android.Provider,
// Android.Manifest): a context with a real cache folder, the device's resources and theme, intents (an intent
// naming one of the app's activities launches it, as the device does), and a package manager that resolves
// intents against the activities installed on the device stand-in and gives the app's own package info from the
// AndroidManifest.xml its assembly carries (as an embedded resource of that name).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.StandIn;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string WindowService = "window";

        private static readonly AlarmManager Alarms = new AlarmManager();
        private static readonly PackageManager Packages = new PackageManager();
        private static readonly Res.Resources DeviceResources = new Res.Resources();
        private static readonly Res.Resources.Theme DeviceTheme = new Res.Resources.Theme();
        private static readonly Android.Views.IWindowManager Windows = new Android.Views.WindowManager();
        private static string _packageName = "com.elvinia.tickets";

        private Res.Resources _resources;

        public string PackageName
        {
            get => _packageName;
            set => _packageName = value;
        }

        /// <summary>
        /// Android puts an app's cache folder in the app's private internal storage. This stub
        /// builds the folder under the system temp path, inside a folder named after the package
        /// name, and creates it again on every read.
        /// </summary>
        public Java.IO.File CacheDir => new Java.IO.File(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), PackageName, "cache")).FullName);

        public PackageManager PackageManager => Packages;

        public Res.Resources Resources => _resources ?? DeviceResources;

        public Res.Resources.Theme Theme => DeviceTheme;

        public Java.Lang.Object GetSystemService(string name)
        {
            // Only the alarm and window names give a service in this stub. Any other name gives
            // null, even names for which Android returns one of its system services.
            return name == AlarmService ? Alarms : name == WindowService ? (Java.Lang.Object)Windows : null;
        }

        // A context whose resources carry the given configuration.
        public Context CreateConfigurationContext(Res.Configuration overrideConfiguration)
        {
            return new Context { _resources = new Res.Resources(overrideConfiguration) };
        }

        // The headless app ships no drawables, so only a found resource id gives one (without pixels).
        public Android.Graphics.Drawables.Drawable GetDrawable(int id)
        {
            // Android throws Resources.NotFoundException for an id it does not have. This stub
            // gives null for id 0 and an empty drawable for any other id, without checking the id.
            return id == 0 ? null : new Android.Graphics.Drawables.Drawable();
        }

        public Permission CheckSelfPermission(string permission)
        {
            lock (AndroidDevice.GrantedPermissions)
            {
                return AndroidDevice.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
            }
        }

        /// <summary>
        /// Android throws ActivityNotFoundException when no activity resolves the intent. This stub
        /// never throws: it records every intent and launches only those whose component type is an
        /// Activity subclass.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            lock (AndroidDevice.StartedActivities)
            {
                AndroidDevice.StartedActivities.Add(intent);
            }
            if (typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                MainThread.Post(() => AndroidDevice.Launch(intent));
            }
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearTop = 0x4000000,
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionInsert = "android.intent.action.INSERT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, System.Type type)
        {
            ComponentType = type;
        }

        // A chooser intent carrying the target intent and the prompt title, as the system's chooser receives them.
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser._extras[ExtraIntent] = target;
            chooser._extras[ExtraTitle] = title;
            return chooser;
        }

        public System.Type ComponentType { get; }

        public string Action { get; private set; }

        public string Type { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public ICollection<string> Categories { get; } = new List<string>();

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, long value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, Android.OS.IParcelable value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            _extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return _extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return _extras.TryGetValue(name, out var value) && value is bool b ? b : defaultValue;
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as Java.Lang.Object : null;
        }

        public string GetStringExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as string : null;
        }

        public string[] GetStringArrayExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as string[] : null;
        }

        // Extras do not take part, as on Android.
        public bool FilterEquals(Intent other)
        {
            return other != null && Action == other.Action && Type == other.Type && ComponentType == other.ComponentType
                && Data?.ToString() == other.Data?.ToString() && Categories.OrderBy(c => c).SequenceEqual(other.Categories.OrderBy(c => c));
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter(string action)
        {
            _actions.Add(action);
        }

        internal bool Matches(Intent intent)
        {
            return _actions.Contains(intent.Action);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Exported { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 0x10000
    }

    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager()
        {
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            lock (AndroidDevice.InstalledActivities)
            {
                // Android's MatchDefaultOnly keeps only activities that declare the DEFAULT
                // category. This stub ignores the flags and the intent's categories, and matches
                // on action, scheme and MIME type alone.
                return AndroidDevice.InstalledActivities.Where(a => a.Matches(intent)).ToList();
            }
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Android gives package info for any installed package. This stub answers only for the
            // app's own package name and throws NameNotFoundException for every other name. It
            // also ignores the flags.
            var manifest = packageName != Application.Context.PackageName ? null : AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic).Select(a => a.GetManifestResourceStream("AndroidManifest.xml")).FirstOrDefault(m => m != null);
            if (manifest == null)
            {
                throw new NameNotFoundException();
            }
            using (manifest)
            {
                XNamespace android = "http://schemas.android.com/apk/res/android";
                var root = XElement.Load(manifest);
                return new PackageInfo
                {
                    VersionName = (string)root.Attribute(android + "versionName"),
                    LongVersionCode = (long?)root.Attribute(android + "versionCode") ?? 0,
                    ApplicationInfo = new ApplicationInfo((string)root.Element("application")?.Attribute(android + "label"))
                };
            }
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }

        public long LongVersionCode { get; internal set; }

        public ApplicationInfo ApplicationInfo { get; internal set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        private readonly string _label;

        internal ApplicationInfo(string label)
        {
            _label = label;
        }

        public string LoadLabel(PackageManager pm)
        {
            // Android resolves a label resource reference and falls back to the package name when
            // there is no label. This stub returns the manifest's raw label text, which is null
            // when the label is absent.
            return _label;
        }
    }

    // An installed activity's intent filter: a null scheme or MIME type accepts any.
    public class ResolveInfo : Java.Lang.Object
    {
        private readonly string _action;
        private readonly string _scheme;
        private readonly string _mimeType;

        public ResolveInfo(string action, string scheme = null, string mimeType = null)
        {
            _action = action;
            _scheme = scheme;
            _mimeType = mimeType;
        }

        internal bool Matches(Intent intent)
        {
            return intent.Action == _action && (_scheme == null || _scheme == intent.Data?.Scheme) && (_mimeType == null || _mimeType == intent.Type);
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string _value;

        private Uri(string value)
        {
            _value = value;
        }

        /// <summary>
        /// Android takes a scheme only from a colon that comes before any '/', '?' or '#'. This
        /// stub takes everything before the first colon, wherever that colon is.
        /// </summary>
        public string Scheme => _value.Contains(':') ? _value.Substring(0, _value.IndexOf(':')) : null;

        public string Host => System.Uri.TryCreate(_value, System.UriKind.Absolute, out var uri) ? uri.Host : null;

        public string Path => System.Uri.TryCreate(_value, System.UriKind.Absolute, out var uri) ? uri.AbsolutePath : null;

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return _value;
        }
    }
}

namespace Android.Provider
{
    public static class CalendarContract
    {
        public static class Events
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.calendar/events");
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteCalendar = "android.permission.WRITE_CALENDAR";
        }
    }
}
