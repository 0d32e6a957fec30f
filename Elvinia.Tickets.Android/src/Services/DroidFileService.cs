/*
 * Opens a local file in another app with a view intent, exposing it through the app's FileProvider
 * content URI.
 */
using Android.App;
using Android.Content;
using Android.Webkit;
using AndroidX.Core.Content;

namespace Elvinia.Tickets.Services
{
    public class DroidFileService : IFileService
    {
        public void OpenFile(string filePath)
        {
            var context = Application.Context;
            var uri = FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", new Java.IO.File(filePath));
            var mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(MimeTypeMap.GetFileExtensionFromUrl(filePath)) ?? "*/*";
            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(uri, mimeType);
            // Grants the receiving app read access to the URI. NewTask is needed to start from the
            // application context.
            intent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);
            context.StartActivity(intent);
        }
    }
}
