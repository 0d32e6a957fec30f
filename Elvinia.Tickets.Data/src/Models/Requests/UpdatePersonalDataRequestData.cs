/*
 * Personal data update whose new DateOfBirth hides the base one and writes "yyyy-MM-dd"; values
 * set through a UserPersonalInfo reference land in the hidden property.
 */
using BaseTools.Core.Utility.JsonConverters;
using Newtonsoft.Json;
using System;

namespace Elvinia.Tickets.Data.Models.Requests
{
    public class UpdatePersonalDataRequestData : UserPersonalInfo
    {
        [JsonProperty("dateOfBirth"), JsonConverter(typeof(DateTimeFormatConverter), "yyyy-MM-dd")]
        public new DateTime? DateOfBirth { get; set; }
    }
}
