/*
 * Downloads an image over an HTTP connection and decodes it into an Android bitmap, and also
 * offers a blocking wrapper for synchronous callers. Any exception during connect, read or decode
 * yields null instead of being thrown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using BaseTools.Core;
using BaseTools.Core.Threading;

namespace Elvinia.Tickets.Helpers
{
    public static class BitmapHelper
    {
        public static async Task<Bitmap> GetBitmapFromUrlAsync(string imageUrl)
        {
            try
            {
                var url = new Java.Net.URL(imageUrl);
                Java.Net.HttpURLConnection connection =
                    (Java.Net.HttpURLConnection)url.OpenConnection();
                connection.DoInput = true;
                await connection.ConnectAsync();
                Stream inputStream = connection.InputStream;
                var bitmap = await BitmapFactory.DecodeStreamAsync(inputStream);
                connection.Disconnect();
                return bitmap;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Bitmap GetBitmapFromUrl(string imageUrl)
        {
            // TaskWaiter holds the calling thread until the async download returns a bitmap or
            // null.
            return TaskWaiter.WaitSynchronously(GetBitmapFromUrlAsync(imageUrl));
        }
    }
}
