// Stand-in for the Android device/SDK surface (AndroidX, Material): FileProvider hands out content URIs for
// real files as a provider with <root-path name="root" path="."/> does: content://<authority>/root<absolute path>;
// the AppCompat activity and button and the Material tab bar are their plain Android counterparts.
using Android.Content;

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

        public class Tab : Java.Lang.Object
        {
        }
    }
}
