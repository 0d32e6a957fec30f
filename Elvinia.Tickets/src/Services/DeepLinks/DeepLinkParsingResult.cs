/*
 * Carries a link's match flag and its collected path and query values.
 */
namespace Elvinia.Tickets.Services.DeepLinks
{
    public class DeepLinkParsingResult
    {
        public bool Success { get; set; }
        public QueryParametersCollection Parameters { get; private set; } = new QueryParametersCollection();
    }
}
