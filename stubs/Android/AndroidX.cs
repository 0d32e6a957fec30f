// Stand-in for the Android device/SDK surface (AndroidX, Material): FileProvider hands out content URIs for
// real files as a provider with <root-path name="root" path="."/> does: content://<authority>/root<absolute path>;
// the local broadcast manager delivers an intent to the receivers registered for its action, on the main thread;
// a notification builder keeps what it is given and the app's notifications are on as the device's setting says;
// the AppCompat activity and button, the refresh layout, the
// pager and the Material tab bar and floating button are their plain Android counterparts (the headless tab bar
// has no tabs, as the headless Forms platform builds none).
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;

namespace AndroidX.Core.Content
{
    public class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            return Android.Net.Uri.Parse("content://" + authority + "/root" + file.AbsolutePath);
        }
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private int _color;
            private Android.Graphics.Bitmap _largeIcon;

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetColor(int argb)
            {
                _color = argb;
                return this;
            }

            public Builder SetLargeIcon(Android.Graphics.Bitmap icon)
            {
                _largeIcon = icon;
                return this;
            }
        }
    }
}

namespace AndroidX.Core.App
{
    public class NotificationManagerCompat : Java.Lang.Object
    {
        private NotificationManagerCompat()
        {
        }

        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat();
        }

        public bool AreNotificationsEnabled()
        {
            return AndroidDevice.NotificationsEnabled;
        }
    }
}

namespace AndroidX.Core.View
{
    public static class ViewCompat
    {
        public static void SetBackgroundTintList(global::Android.Views.View view, global::Android.Content.Res.ColorStateList tintList)
        {
            view.BackgroundTintList = tintList;
        }
    }
}

namespace AndroidX.LocalBroadcastManager.Content
{
    public class LocalBroadcastManager : Java.Lang.Object
    {
        private static readonly LocalBroadcastManager Instance = new LocalBroadcastManager();

        private readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _receivers = new List<(BroadcastReceiver, IntentFilter)>();

        private LocalBroadcastManager()
        {
        }

        public static LocalBroadcastManager GetInstance(Context context)
        {
            return Instance;
        }

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_receivers)
            {
                _receivers.Add((receiver, filter));
            }
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_receivers)
            {
                _receivers.RemoveAll(r => r.Receiver == receiver);
            }
        }

        // True when a registered receiver matches; it gets the intent on the main thread.
        public bool SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> receivers;
            lock (_receivers)
            {
                receivers = _receivers.Where(r => r.Filter.Matches(intent)).Select(r => r.Receiver).ToList();
            }
            foreach (var receiver in receivers)
            {
                MainThread.Post(() => receiver.OnReceive(Android.App.Application.Context, intent));
            }
            return receivers.Count > 0;
        }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : global::Android.Views.ViewGroup
    {
        public SwipeRefreshLayout(Context context)
            : base(context)
        {
        }

        public bool Refreshing { get; set; }
    }
}

namespace AndroidX.ViewPager.Widget
{
    public class ViewPager : global::Android.Views.ViewGroup
    {
        public ViewPager(Context context)
            : base(context)
        {
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatButton : Android.Widget.Button
    {
        public AppCompatButton(Context context)
            : base(context)
        {
        }
    }
}

namespace Google.Android.Material.Tabs
{
    public class TabLayout : global::Android.Views.ViewGroup
    {
        public TabLayout(Context context)
            : base(context)
        {
        }

        public Tab GetTabAt(int index)
        {
            return null;
        }

        public class Tab : Java.Lang.Object
        {
            private readonly TabLayout _parent;

            internal Tab(TabLayout parent)
            {
                _parent = parent;
            }

            public int Position { get; internal set; }

            public global::Android.Views.View CustomView { get; set; }

            public Tab SetCustomView(int layoutResId)
            {
                CustomView = Layouts.Inflate(_parent.Context, layoutResId);
                return this;
            }
        }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : global::Android.Widget.ImageButton
    {
        public FloatingActionButton(Context context)
            : base(context)
        {
        }

        public bool UseCompatPadding { get; set; }
    }
}
