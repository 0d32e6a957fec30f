/*
 * The user's profile as read from JSON. It extends UserPersonalInfo with user name, full name,
 * contact preferences, preferred complex list, bonus card level and number, and Apple user id.
 * Properties marked JsonIgnore hold app-side state that never goes to or from JSON.
 */
using Elvinia.Tickets.Data.JsonConverters;
using Newtonsoft.Json;
using System.Collections.Generic;
namespace Elvinia.Tickets.Data.Models
{
    public class User : UserPersonalInfo
    {
        [JsonProperty("userName")]
        public string Username { get; set; }

        [JsonProperty("fullName")]
        public string FullName { get; set; }

        /// <summary>
        /// Email hides the base property with the same JSON name. Code holding a UserPersonalInfo
        /// reference sees the base value, a separate one.
        /// </summary>
        [JsonProperty("email")]
        public new string Email { get; set; }

        [JsonProperty("sendNewsletter")]
        public bool? SendNewsletter { get; set; }

        [JsonProperty("preferredComplexList")]
        public List<string> PreferredComplexList { get; set; }

        [JsonProperty("contactByThirdParty")]
        public bool? Opera { get; set; }

        [JsonProperty("wishToReceiveSMS")]
        public bool? FamilyClubAndChildrenActions { get; set; }

        /// <summary>
        /// The card level is read from the "memberLevelName" field.
        /// </summary>
        [JsonProperty("memberLevelName")]
        public BonusCardType BonusCardType { get; set; }

        [JsonProperty("cardNumber")]
        public string BonusCardNumber { get; set; }

        [JsonProperty("appleUserId")]
        public string AppleUserId { get; set; }


        [JsonIgnore]
        public string Password { get; set; }

        [JsonIgnore]
        public bool IsPushNotificationAllowed { get; set; }

        [JsonIgnore]
        public bool IsConnectedToFacebook { get; set; }

        [JsonIgnore]
        public bool IsConnectedToApple { get; set; }

        [JsonIgnore]
        public string Country { get; set; }
        
        /// <summary>
        /// False only for Free, which None shares. LoyaltyRewards and every other level count as
        /// active.
        /// </summary>
        [JsonIgnore]
        public bool IsBonusCardActive => BonusCardType != BonusCardType.Free;
    }
}
