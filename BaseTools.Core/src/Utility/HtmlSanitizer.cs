using System;
using System.Net;
using System.Text.RegularExpressions;

namespace BaseTools.Core.Utility
{
    public static class HtmlSanitizer
    {
        private static readonly Regex TagsRegex = new Regex("<[^>]+?>", RegexOptions.Compiled | RegexOptions.Multiline);

        public static string RemoveHtmlFromString(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // Tags are stripped before decoding, so encoded text like &lt;b&gt; survives as a
            // literal <b>.
            var clearedText = TagsRegex.Replace(input, string.Empty);
            clearedText = WebUtility.HtmlDecode(clearedText);
            return clearedText;
        }
    }
}
