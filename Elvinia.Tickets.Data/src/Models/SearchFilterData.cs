/*
 * Holds the technology and version filter options. An option's Label falls back to its Name when
 * no label is set.
 */
using System.Collections.Generic;
using BaseTools.Core.Common;
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class SearchFiltersResponse
    {
        public List<ExtendedFilterItem> Technologies { get; set; } = new List<ExtendedFilterItem>();
        public List<ExtendedFilterItem> Versions { get; set; } = new List<ExtendedFilterItem>();
    }

    public class ExtendedFilterItem
    {
        /// <summary>
        /// Compares filter items by Name only, so items with a different Id or Label but the same
        /// Name count as equal.
        /// </summary>
        public static IEqualityComparer<ExtendedFilterItem> EqualityComparer { get; }
            = KeyEqualityComparer<ExtendedFilterItem>.Create(f => f.Name);

        private string _label;

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("label")]
        public string Label
        {
            // Both null and "" fall back to Name, so a null label with Name "3D" reads "3D".
            get => string.IsNullOrEmpty(_label)
                ? Name
                : _label;
            set => _label = value;
        }
    }
}
