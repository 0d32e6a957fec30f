using System;
using System.Net;

namespace Elvinia.Tickets.Data.Services
{
    public class ApiService
    {
        public const string ApiScheme = "https";
        public const string ApiHost = "tickets-api.example";
        public const string BaseApiAddress = ApiScheme + "://" + ApiHost + "/";

        public static string GetFileUrlWithApi(string path) => GetFileUrlWithApi(BaseApiAddress, path);

        /// <summary>
        /// apiAddress must end with a slash, because "api/v1/..." is appended straight after it.
        /// </summary>
        protected static string GetFileUrlWithApi(string apiAddress, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            // Absolute URLs are returned unchanged. Anything else is treated as a server-side path
            // and routed through the media endpoint.
            if (!Uri.IsWellFormedUriString(path, UriKind.Absolute))
            {
                return $"{apiAddress}api/v1/media/files?path={WebUtility.UrlEncode(path)}";
            }
            return path;
        }
    }
}
