/*
 * Contact details and message text read from JSON.
 */
namespace Elvinia.Tickets.Data.Models
{
    using Newtonsoft.Json;

    public class ContactInfo
    {
        /// <summary>
        /// The JSON key is "mail", and the subject key is "mail_subject".
        /// </summary>
        [JsonProperty("mail")]
        public string Email { get; set; }

        [JsonProperty("mail_subject")]
        public string EmailSubject { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
