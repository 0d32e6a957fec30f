using System.Runtime.Serialization;

namespace Elvinia.Tickets.Data.Models
{
    /// <summary>
    /// Members with EnumMember use names containing spaces when converted to strings, and the
    /// others use their own names. Free means no active card.
    /// </summary>
    public enum BonusCardType
    {
        Free,
        CBC,

        [EnumMember(Value = "CBC Black")]
        CBCBlack,

        [EnumMember(Value = "Basic Level")]
        BasicLevel,

        [EnumMember(Value = "Gold Level")]
        GoldLevel,

        [EnumMember(Value = "Platinum Level")]
        PlatinumLevel,

        [EnumMember(Value = "Silver Level")]
        SilverLevel,

        FFC,

        // The names the app reads for the kinds above
        None = Free,
        BonusCard = CBC,
        IndividualCard = CBC,
        BonusCardBlack = CBCBlack,
        FamilyCard = CBCBlack,
        FamilyFilmClub = FFC,
        FamilyFilmClubCard = FFC,
        FamilyClub = FFC,

        // Rewards shown without a card of one's own
        LoyaltyRewards
    }
}
