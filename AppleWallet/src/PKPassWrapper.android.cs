/*
 * Stores pass data in one fixed file in the app cache, exposes it through a FileProvider content
 * URI and hands that URI to whatever Android app views the pkpass MIME type. Both factories write
 * to the same path, so a newer wrapper overwrites the file behind an older wrapper's URI.
 * Checking, replacing and removing passes throw NotSupportedException; both add methods open the
 * viewer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AppleWallet
{
    public class PKPassWrapper
    {
        private const string NotSupportedExceptionMessage = "Third-party applications do not support this feature";
        private const string PKPassMIMEType = "application/vnd.apple.pkpass";
        private const string BundleTempFilePath = "AppleWalletBundle.pkpass";

        private PKPassWrapper(Android.Net.Uri passFileUri)
        {
            PkPassFileUri = passFileUri;
        }

        private Android.Net.Uri PkPassFileUri { get; }

        /// <summary>
        /// Every path, package query and intent below is resolved against this activity.
        /// </summary>
        private static Android.App.Activity CurrentActivity => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

        /// <summary>
        /// One cache path shared by all instances.
        /// </summary>
        private static string TempFilePath
        {
            get
            {
                return Path.Combine(CurrentActivity.CacheDir.AbsolutePath, BundleTempFilePath);
            }
        }

        /// <summary>
        /// True when at least one installed activity handles a VIEW of the pkpass MIME type;
        /// MatchDefaultOnly counts only activities accepting the default category.
        /// </summary>
        public static bool IsPassKitAvailable
        {
            get
            {
                PackageManager pm = CurrentActivity.PackageManager;
                Intent shareIntent = new Intent();
                shareIntent.SetAction(Intent.ActionView);
                shareIntent.SetType(PKPassMIMEType);
                IList<ResolveInfo> activities = pm.QueryIntentActivities(shareIntent, PackageInfoFlags.MatchDefaultOnly);
                return activities.Count > 0;
            }
        }

        public event EventHandler AddPassesFinished;

        public static PKPassWrapper FromArray(byte[] bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            File.WriteAllBytes(TempFilePath, bytes);

            return new PKPassWrapper(GetUriForTempFile());
        }

        public static PKPassWrapper FromStream(Func<Stream> stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            // The factory is called once, and its stream is disposed after copying.
            using (Stream filestream = stream())
            {
                if (filestream == null)
                    throw new NullReferenceException();
                // File.Create truncates any earlier temp file before the copy.
                using (FileStream file = System.IO.File.Create(TempFilePath)) 
                {
                    filestream.CopyTo(file);
                }
            }
            return new PKPassWrapper(GetUriForTempFile());
        }

        private static Android.Net.Uri GetUriForTempFile()
        {
            var fileToShare = new Java.IO.File(TempFilePath);
            if (!fileToShare.Exists())
            {
                throw new FileNotFoundException();
            }

            // Deletion is deferred to process exit, so the file stays readable while the viewer
            // opens it.
            fileToShare.DeleteOnExit();

            // The authority must match a FileProvider declared with the package name plus
            // ".fileprovider", or GetUriForFile throws.
            var uri = AndroidX.Core.Content.FileProvider.GetUriForFile(CurrentActivity, 
                Application.Context.PackageName + ".fileprovider", 
                fileToShare);
            return uri;
        }

        public bool ContainsInLibrary()
        {
            throw new NotSupportedException(NotSupportedExceptionMessage);
        }

        public void AddToLibrary()
        {
            Add();
        }

        public void Replace()
        {
            throw new NotSupportedException(NotSupportedExceptionMessage);
        }

        public void AddToLibraryOrReplace()
        {
            Add();
        }

        public void RemoveFromLibrary()
        {
            throw new NotSupportedException(NotSupportedExceptionMessage);
        }

        private void Add()
        {
            Intent intent = new Intent();
            // NewTask lets the viewer start as its own task; GrantReadUriPermission lets it read
            // the content URI.
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
            intent.SetAction(Intent.ActionView);
            intent.AddCategory(Intent.CategoryBrowsable);
            intent.SetDataAndType(PkPassFileUri, PKPassMIMEType);
            CurrentActivity.StartActivity(intent);
            // Raised as soon as StartActivity returns, not when the user finishes with the viewer.
            AddPassesFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
