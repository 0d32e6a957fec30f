/*
 * JSON body with the email address for a password reset.
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models.Requests
{
    public class ResetPasswordRequestData
    {
        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
