/*
 * JSON body for Apple sign-in, sent as "email" and "appleUserId".
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models.Requests
{
    public class AppleSignInRequestData
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("appleUserId")]
        public string AppleUserId { get; set; }
    }
}
