/*
 * Maps one URL path template both to a regex that recognises incoming deep links and to a format
 * string that builds outgoing ones. Setting PathPattern derives the regex, the ordered parameter
 * names and the format together, so it must come before TryParse or CreateLink. TryParse strips
 * HostPart, matches the rest and gathers path and query values. On a match it calls the
 * OnLinkParsed hook and then OnSuccess. Subclasses set the pattern in their constructor and
 * override the hook to navigate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Elvinia.Tickets.ViewModels;

namespace Elvinia.Tickets.Services.DeepLinks
{
    public class DeepLinkMapping
    {
        private static readonly char[] QueryItemsSeparators = { '&' };
        private static readonly char[] ParamterKeyValueSeparator = { '=' };

        private string _pathPattern;
        /// <summary>
        /// Path parameter names in template order; index i names regex group i+1 and format slot
        /// {i}.
        /// </summary>
        private List<string> _pathParameters;
        private string _pathFormat;

        public DeepLinkMapping()
        {
            HostPart = "https://app.moviehall.example/";
        }

        public string HostPart { get; set; }

        // E.g deeplinks/event/{eventId}
        public string PathPattern
        {
            get => _pathPattern;
            set
            {
                _pathPattern = value;
                // Each {name} becomes a capture group that stops at a slash, backslash or question
                // mark, so the query string of the original link never ends up in a path value.
                var pattern = Regex.Replace(_pathPattern, @"\{(?<parameterName>[^\}]*)\}", (match) =>
                {
                    return "([^\\/\\\\\\?]*)";
                });
                ParsingRegex = new Regex(pattern);

                _pathParameters = new List<string>();
                // For deeplinks/event/{eventId} this yields the format deeplinks/event/{0} and the
                // name list [eventId].
                _pathFormat = Regex.Replace(_pathPattern, @"\{(?<parameterName>[^\}]*)\}", (match) =>
                {
                    var parameterName = match.Groups["parameterName"].Value;
                    _pathParameters.Add(parameterName);
                    return "{" + (_pathParameters.Count - 1) + "}";
                });
            }
        }

        public NavigationService NavigationService { get; set; }
        public IAccountService AccountService { get; set; }
        /// <summary>
        /// Its group count must stay in step with _pathParameters, which only the PathPattern
        /// setter keeps aligned.
        /// </summary>
        public Regex ParsingRegex { get; set; }

        /**
         * url = https://app.moviehall.example/deeplinks/event/xxx
         */
        public DeepLinkParsingResult TryParse(Uri uri)
        {
            var pathAndQuery = uri.OriginalString;
            // The prefix check ignores case; a link without the host is matched as it stands.
            if (pathAndQuery.StartsWith(HostPart, StringComparison.InvariantCultureIgnoreCase))
            {
                pathAndQuery = pathAndQuery.Substring(HostPart.Length);
            }

            var result = new DeepLinkParsingResult();
            var match = ParsingRegex.Match(pathAndQuery);
            // On no match, Success stays false, Parameters stays empty and no hook runs.
            if (!match.Success) return result;

            result.Success = true;
            for (var i = 1; i < match.Groups.Count; i++)
            {
                var parameterName = _pathParameters[i - 1];
                var parameterValue = Uri.UnescapeDataString(match.Groups[i].Value);
                result.Parameters[parameterName] = parameterValue;
            }

            if (!String.IsNullOrEmpty(uri.Query))
            {
                var query = uri.Query;
                foreach (var part in query.TrimStart('?').Split(QueryItemsSeparators, StringSplitOptions.RemoveEmptyEntries))
                {
                    var parameterValues = part.Split(ParamterKeyValueSeparator, StringSplitOptions.RemoveEmptyEntries);
                    // Empty pieces are dropped, so in ?x=1&flag&a=b=c, x gets 1, flag gets a null
                    // value, and a=b=c, with three pieces, is skipped.
                    if (parameterValues.Length == 0 || parameterValues.Length > 2) continue;
                    var parameterName = parameterValues[0];
                    string parameterValue = null;
                    if (parameterValues.Length == 2)
                    {
                        parameterValue = Uri.UnescapeDataString(parameterValues[1]);
                    }
                    result.Parameters.Add(new QueryParameter()
                    {
                        Key = parameterName,
                        Value = parameterValue
                    });
                }
            }

            OnLinkParsed(result);
            OnSuccess?.Invoke(result);

            return result;
        }

        /// <summary>
        /// Removes each path parameter from the caller's collection while filling the format, so
        /// whatever remains becomes the query string with escaped values.
        /// </summary>
        protected string CreateLink(QueryParametersCollection parameters)
        {
            var pathParameterValues = new string[_pathParameters.Count];
            for (int i = 0; i < _pathParameters.Count; i++)
            {
                var parameterName = _pathParameters[i];
                pathParameterValues[i] = parameters[parameterName];
                parameters.Delete(parameterName);
            }

            var path = String.Format(_pathFormat, pathParameterValues);
            var link = System.IO.Path.Combine(HostPart, path);

            if (parameters.Count > 0)
            {
                var queryString = String.Join("&", parameters.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
                link += "?" + queryString;
            }

            return link;
        }

        public virtual void OnLinkParsed(DeepLinkParsingResult result)
        {
        }

        public Action<DeepLinkParsingResult> OnSuccess { get; set; }

        public string UriPattern { get; set; }
    }
}
