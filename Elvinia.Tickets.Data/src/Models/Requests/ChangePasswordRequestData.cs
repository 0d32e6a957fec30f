/*
 * JSON body for a password change: current password, new password and its confirmation. Nothing
 * here compares the last two.
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models.Requests
{
    public class ChangePasswordRequestData
    {
        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("newPassword")]
        public string NewPassword { get; set; }

        [JsonProperty("confirmPassword")]
        public string ConfirmPassword { get; set; }
    }
}
