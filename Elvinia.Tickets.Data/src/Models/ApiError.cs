/*
 * Holds the JSON error body of a failed request; ApiMethodInvoker reads it and, when the body
 * can't be read, fills Code and Message itself.
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    /// <summary>
    /// The error body of a failed request.
    /// </summary>
    public class ApiError
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("errorType")]
        public ErrorType ErrorType { get; set; }

        [JsonProperty("errorCode")]
        public ErrorCode ErrorCode { get; set; }
    }
}
