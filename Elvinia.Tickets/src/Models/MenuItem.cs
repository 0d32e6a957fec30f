/*
 * Identifies menu entries, with name prefixes grouping them into account, settings and info
 * sections. Values count from zero in declaration order, so reordering the entries changes their
 * integer values.
 */
namespace Elvinia.Tickets.Models
{
    public enum MenuItem {
        MyAccountLoyalty,
        MyAccountHistory,
        MyAccountWatchlist,
        MyAccountNotifications,
        MyAccountTickets,
        MyAccountSettings,
        MyAccountInformation,
        MyAccountLogout,
        MyAccountPersonalData,
        SettingsFavoriteGenres,
        SettingsFavoriteCinemas,
        SettingsInfoServices,
        SettingsLanguage,
        InfoBonusCard,
        InfoContactUs,
        InfoHelp,
        InfoFeedback,
        InfoLegalInfo,
        InfoImpressum,
        InfoB2BContact,
        InfoDeveloper,
    }
}
