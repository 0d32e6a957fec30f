/*
 * JSON body whose RechargeItemId is sent under the name "concessionId".
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models.Requests
{
    public class RechargeBonusCardRequestData
    {
        [JsonProperty("concessionId")]
        public string RechargeItemId { get; set; }
    }
}
