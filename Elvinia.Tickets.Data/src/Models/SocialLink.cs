/*
 * Maps a social link and derives SocialLinkType from Title by case-insensitive enum parsing. An
 * unknown or null title yields the enum's default value.
 */
using System;
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class SocialLink
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonIgnore]
        public SocialLinkType SocialLinkType
        {
            get
            {
                Enum.TryParse(Title, true, out SocialLinkType type);
                return type;
            }
        }
    }
}
