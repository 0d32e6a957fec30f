using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models.Requests
{
    /// <summary>
    /// Body for checking an email address.
    /// </summary>
    public class ValidateEmailRequestData
    {
        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
