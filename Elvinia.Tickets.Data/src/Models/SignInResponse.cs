/*
 * Maps a sign-in response that holds the auth token and the signed-in user.
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class SignInResponse
    {
        [JsonProperty("token")]
        public AuthToken Token { get; set; }

        [JsonProperty("user")]
        public User User { get; set; }
    }
}
