/*
 * Sets the Authorization and Accept-Language headers on each outgoing request before the base
 * HttpClientHandler sends it. Both values are read through the delegates on every request, so a
 * token or language that changes later applies to the next call without rebuilding the handler.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Elvinia.Tickets.Data.Services
{
    /// <summary>
    /// Puts the current token into requests marked with an Authorization scheme, and the current
    /// language into every request.
    /// </summary>
    public class AuthenticatedHttpClientHandler : HttpClientHandler
    {
        private readonly Func<string> _getToken;
        private readonly Func<string> _getAcceptLanguage;

        public AuthenticatedHttpClientHandler(Func<string> getToken, Func<string> getAcceptLanguage)
        {
            _getToken = getToken;
            _getAcceptLanguage = getAcceptLanguage;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Only requests that already carry an Authorization header get the token, so calls
            // sent without one go out with no credentials.
            var authorization = request.Headers.Authorization;
            if (authorization != null)
            {
                var token = _getToken();
                // The caller's scheme is kept. An empty token leaves the scheme with no parameter
                // instead of dropping the header.
                request.Headers.Authorization = string.IsNullOrEmpty(token)
                    ? new AuthenticationHeaderValue(authorization.Scheme)
                    : new AuthenticationHeaderValue(authorization.Scheme, token);
            }

            var language = _getAcceptLanguage();
            if (!string.IsNullOrEmpty(language))
            {
                // The existing values are cleared first so this language replaces them.
                // TryAddWithoutValidation then adds the string unparsed, so a list such as "de-DE,
                // en;q=0.8" goes through as given.
                request.Headers.AcceptLanguage.Clear();
                request.Headers.TryAddWithoutValidation("Accept-Language", language);
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
