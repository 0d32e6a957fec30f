/*
 * Social link networks; Unknown is zero and so the default.
 */
namespace Elvinia.Tickets.Data.Models
{
    public enum SocialLinkType
    {
        Unknown,
        Instagram,
        Facebook
    }
}
