// Stand-in for the Android device/SDK surface (AndroidX.Core.Content): FileProvider hands out content URIs for
// real files as a provider with <root-path name="root" path="."/> does: content://<authority>/root<absolute path>.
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
