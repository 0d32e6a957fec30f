/*
 * URL helpers built on UriBuilder. ReplaceHost changes scheme and host, while AddQueryParameter
 * sets one query parameter; both rebuild the string from chosen URI components.
 */
using System;
using System.Web;

namespace BaseTools.Core.Utility
{
    public static class UrlUtils
    {
        /// <summary>
        /// Trying to reformat URI with a new host
        /// </summary>
        /// <param name="url"></param>
        /// <param name="host"></param>
        /// <param name="scheme"></param>
        public static string ReplaceHost(string url, string host, string scheme = "http")
        {
            // UriBuilder accepts a string without a scheme and assumes http, and throws on a
            // string it cannot parse.
            var uriBuilder = new UriBuilder(url);
            uriBuilder.Scheme = scheme;
            uriBuilder.Host = host;

            return uriBuilder.Uri.GetComponents(UriComponents.Fragment | UriComponents.Host | UriComponents.Path | UriComponents.Query | UriComponents.Scheme | UriComponents.UserInfo, UriFormat.UriEscaped);
        }

        public static string AddQueryParameter(string url, string paramName, string paramValue)
        {
            var uriBuilder = new UriBuilder(url);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            // The indexer replaces any existing value for that name, and ToString writes the whole
            // query back URL-encoded.
            query[paramName] = paramValue;
            uriBuilder.Query = query.ToString();
            // Unlike ReplaceHost, the port is kept here.
            return uriBuilder.Uri.GetComponents(UriComponents.Fragment | UriComponents.Host | UriComponents.Port | UriComponents.Path | UriComponents.Query | UriComponents.Scheme | UriComponents.UserInfo, UriFormat.UriEscaped);
        }

    }
}
