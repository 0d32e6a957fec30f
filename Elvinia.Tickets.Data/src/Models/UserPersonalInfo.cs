/*
 * Personal details shared by User and the update request. Gender is held twice, as the JSON text
 * "gender" and as the Gender enum. Each setter writes the other's backing field through
 * GenderParser, so both stay in step whichever side is set. A setter does nothing when the value
 * is unchanged, so GenderParser isn't called again for the same value.
 */
using Elvinia.Tickets.Data.JsonConverters;
using Newtonsoft.Json;
using System;

namespace Elvinia.Tickets.Data.Models
{
    public class UserPersonalInfo
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// BirthDateConverter turns dates before year 2 into null for this nullable property.
        /// </summary>
        [JsonProperty("dateOfBirth"), JsonConverter(typeof(BirthDateConverter))]
        public DateTime? DateOfBirth { get; set; }

        [JsonProperty("mobilePhone")]
        public string MobilePhone { get; set; }

        [JsonProperty("address1")]
        public string Address1 { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("suburb")]
        public string LocalityName { get; set; }

        [JsonProperty("zipCode")]
        public string ZipCode { get; set; }

        [JsonProperty("workZipCode")]
        public string WorkZipCode { get; set; }
        
        [JsonProperty("gender")]
        public string GenderText
        {
            get => _genderText;
            // The setter is private, but Newtonsoft still uses it when reading because the
            // property has JsonProperty; app code sets Gender instead.
            private set
            {
                if (_genderText != value)
                {
                    _genderText = value;
                    // This writes the _gender field directly, so the Gender setter and its reverse
                    // conversion don't run.
                    _gender = GenderParser.Parse(_genderText);
                }
            }
        }

        [JsonIgnore]
        public Gender Gender
        {
            get => _gender;
            set
            {
                if (_gender != value)
                {
                    _gender = value;
                    // Likewise writes only the text field, keeping the JSON value in step with the
                    // enum.
                    _genderText = GenderParser.ConvertToString(_gender);
                }
            }
        }

        private string _genderText;
        private Gender _gender;
    }
}
