/*
 * Turns a SocialLink into a display item: an icon file for Instagram or Facebook (null for other
 * types) and a Uri parsed from its URL.
 */
using System;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Models
{
    public class SocialLinkItem
    {
        public SocialLinkItem(SocialLink socialLink)
        {
            Image = GetImage(socialLink.SocialLinkType);
            // new Uri throws for a relative or malformed string, so the link must hold an absolute
            // URL.
            Url = new Uri(socialLink.Url);
        }

        public string Image { get; private set; }
        public Uri Url { get; private set; }

        private string GetImage(SocialLinkType socialLinkType)
        {
            switch (socialLinkType)
            {
                case SocialLinkType.Instagram:
                    return "ic_instagram_link.png";
                case SocialLinkType.Facebook:
                    return "ic_facebook_link.png";
                default:
                    return null;
            }
        }
    }
}
