/*
 * JSON body for registration: password, names, phone, email, address fields, newsletter and
 * contact flags, birth date, gender text, preferred complex list and Apple user id. Some C# names
 * differ from the wire names: LocalityName goes out as "suburb", Opera as "contactByThirdParty"
 * and FamilyClubAndChildrenActions as "wishToReceiveSMS".
 */
using System;
using System.Collections.Generic;
using BaseTools.Core.Utility.JsonConverters;
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models.Requests
{
    public class SignUpRequestData
    {
        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("mobilePhone")]
        public string MobilePhone { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("address1")] 
        public string Address1 { get; set; }

        [JsonProperty("city")] 
        public string City { get; set; }

        [JsonProperty("suburb")] 
        public string LocalityName { get; set; }

        [JsonProperty("workZipCode")]
        public string WorkZipCode { get; set; }

        [JsonProperty("zipCode")]
        public string ZipCode { get; set; }

        /// <summary>
        /// The consent flags are bool?, so an unanswered choice can stay null instead of false.
        /// </summary>
        [JsonProperty("sendNewsletter")]
        public bool? SendNewsletter { get; set; }

        /// <summary>
        /// The birth date is written with the "yyyy-MM-dd" format, e.g. 1990-04-15, so no time part
        /// is sent.
        /// </summary>
        [JsonProperty("dateOfBirth"), JsonConverter(typeof(DateTimeFormatConverter), "yyyy-MM-dd")]
        public DateTime? DateOfBirth { get; set; }

        /// <summary>
        /// Gender is plain text here; nothing maps it from the Gender enum as UserPersonalInfo
        /// does.
        /// </summary>
        [JsonProperty("gender")]
        public string Gender { get; set; }

        [JsonProperty("preferredComplexList")]
        public List<string> PreferredComplexList { get; set; }

        [JsonProperty("contactByThirdParty")]
        public bool? Opera { get; set; }

        [JsonProperty("wishToReceiveSMS")]
        public bool? FamilyClubAndChildrenActions { get; set; }

        [JsonProperty("appleUserId")]
        public string AppleUserId { get; set; }
    }
}
