/*
 * JSON body updating three contact preferences; Opera goes out as "contactByThirdParty" and
 * FamilyClubAndChildrenActions as "wishToReceiveSMS".
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models.Requests
{
    public class UpdateInfoServicesRequestData
    {
        [JsonProperty("sendNewsletter")]
        public bool? SendNewsletter { get; set; }

        [JsonProperty("contactByThirdParty")]
        public bool? Opera { get; set; }

        [JsonProperty("wishToReceiveSMS")]
        public bool? FamilyClubAndChildrenActions { get; set; }
    }
}
