/*
 * Downloadable document entry: its type, a display label and a file name.
 */
namespace Elvinia.Tickets.Data.Models
{
    using Newtonsoft.Json;

    public class Document
    {
        [JsonProperty("docType")]
        public DocumentType DocumentType { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        /// <summary>
        /// The file name comes from the JSON key "doc".
        /// </summary>
        [JsonProperty("doc")]
        public string FileName { get; set; }
    }
}
