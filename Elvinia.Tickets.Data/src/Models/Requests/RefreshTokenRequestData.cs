/*
 * JSON body sending the refresh token under the snake_case name "refresh_token".
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models.Requests
{
    public class RefreshTokenRequestData
    {
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }
}
