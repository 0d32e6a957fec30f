using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    /// <summary>
    /// The bearer token and the token that renews it.
    /// </summary>
    public class AuthToken
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }
}
