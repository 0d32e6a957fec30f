/*
 * JSON body sending a Facebook access token as "accessToken".
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models.Requests
{
    public class FacebookLoginRequestData
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }
    }
}
