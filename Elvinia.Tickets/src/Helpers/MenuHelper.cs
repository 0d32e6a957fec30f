/*
 * Turns a MenuItem into what a menu row needs. GetText picks a localized title from
 * StringResources through a switch over the items, and GetIcon builds an image file name from the
 * item's enum name.
 */
using Elvinia.Tickets.Models;
using Elvinia.Tickets.Resources;

namespace Elvinia.Tickets.Helpers
{
	public static class MenuHelper
	{
		/// <summary>
		/// Each call reads the StringResources property again rather than caching the text here.
		/// </summary>
		public static string GetText(MenuItem menuItem)
		{
			switch (menuItem)
			{
				// Some items use strings named for other screens, such as BonusCard_BonusCard,
				// Watchlist_PageTitle, MyTickets_PageTitle, PersonalData and
				// LanguageSelector_ChooseLanguage, so changing one of those strings also changes
				// the menu row.
				case MenuItem.MyAccountLoyalty: return StringResources.BonusCard_BonusCard;
				case MenuItem.MyAccountHistory: return StringResources.MyAccount_History;
				case MenuItem.MyAccountWatchlist: return StringResources.Watchlist_PageTitle;
				case MenuItem.MyAccountNotifications: return StringResources.MyAccount_Notifications;
				case MenuItem.MyAccountTickets: return StringResources.MyTickets_PageTitle;
				case MenuItem.MyAccountSettings: return StringResources.MyAccount_Settings;
				case MenuItem.MyAccountInformation: return StringResources.MyAccount_Information;
				case MenuItem.MyAccountLogout: return StringResources.MyAccount_Logout;
				case MenuItem.MyAccountPersonalData: return StringResources.PersonalData;
				case MenuItem.SettingsFavoriteGenres: return StringResources.Settings_FavoriteGenres_Title;
				case MenuItem.SettingsFavoriteCinemas: return StringResources.Settings_FavoriteCinemas_Title;
				case MenuItem.SettingsInfoServices: return StringResources.Settings_InfoServices;
				case MenuItem.SettingsLanguage: return StringResources.LanguageSelector_ChooseLanguage;
				case MenuItem.InfoBonusCard: return StringResources.Info_BonusCard;
				case MenuItem.InfoContactUs: return StringResources.InfoHelp_ContactUs;
				case MenuItem.InfoHelp: return StringResources.Info_Help;
				case MenuItem.InfoFeedback: return StringResources.Info_Feedback;
				case MenuItem.InfoLegalInfo: return StringResources.Info_LegalInfo;
				case MenuItem.InfoImpressum: return StringResources.Info_Impressum;
				case MenuItem.InfoB2BContact: return StringResources.Info_B2BContact;
				case MenuItem.InfoDeveloper: return StringResources.Info_Developer;
				// An item without a case shows its raw enum name instead of failing.
				default: return menuItem.ToString();
			}
		}

		/// <summary>
		/// The icon file of a menu row, named after the item, e.g. ic_menu_myaccountloyalty.png.
		/// </summary>
		public static string GetIcon(MenuItem menuItem)
		{
			// ToLowerInvariant keeps the name the same under any device culture. Renaming an enum
			// member therefore also renames the icon file that must exist for it.
			return $"ic_menu_{menuItem.ToString().ToLowerInvariant()}.png";
		}
	}
}
