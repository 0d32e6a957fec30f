/*
 * Shares text, optionally with a JPEG image, through the Android share chooser. Both public
 * methods funnel into ShareInternal, which builds an ActionSend intent, attaches the image as a
 * FileProvider content URI when a path is given, and starts the chooser. The task is already
 * complete: true once the chooser starts, false if any step threw.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.Content;
using Elvinia.Tickets.Services;
using Java.Net;

namespace Elvinia.Tickets.Services
{
    public class DroidSharingService : ISharingService
    {
        public DroidSharingService() { }

        public Task<bool> ShareImage(string filePath, string description, SharingOptions options) {
            return ShareInternal(description, filePath, options);
        }

        private Task<bool> ShareInternal(string text, string imagePath, SharingOptions options)
        {
            // A null options falls back to defaults so PromptTitle can be read below.
            options = options ?? new SharingOptions();

            try
            {
                var intent = new Intent(Intent.ActionSend);
                if (imagePath != null)
                {
                    intent.SetType("image/jpeg");
                    var imageFile = new Java.IO.File(imagePath);
                    // The authority is the package name plus ".fileprovider"; if no provider
                    // covers that path, the exception lands in the catch and the result is false.
                    var uri = FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.PackageName + ".fileprovider", imageFile);
                    intent.PutExtra(Intent.ExtraStream, uri);
                }
                else
                {
                    intent.SetType("text/plain");
                }
                // Null or empty text adds no extra, so an image can go out without a caption.
                if (!string.IsNullOrEmpty(text)) {
                    intent.PutExtra(Intent.ExtraText, text);
                }
                var chooserIntent = Intent.CreateChooser(intent, options.PromptTitle);
                chooserIntent.SetFlags(ActivityFlags.ClearTop);
                // NewTask is needed because the chooser is started from the application context
                // rather than an activity.
                chooserIntent.SetFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(chooserIntent);
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Unable to share: {ex.Message}");
                return Task.FromResult(false);
            }
        }

        public Task<bool> Share(string text, SharingOptions options)
        {
            return ShareInternal(text, null, options);
        }

    }

}
