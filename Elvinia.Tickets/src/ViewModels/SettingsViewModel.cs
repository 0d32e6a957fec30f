/*
 * Shows a settings menu with two entries and opens the matching page when an entry is selected.
 * The command passes the item's MenuItem to MenuItemClick, which pushes the page for that value
 * and ignores values it does not handle.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Extensions;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels
{
	public class SettingsViewModel : ViewModelBase
	{
		public ICommand ItemSelectedCommand { get; }

		public List<MenuListItemViewModel> Items { get; }

		public SettingsViewModel()
		{
			ItemSelectedCommand = new ActionCommand<MenuListItemViewModel>(i => MenuItemClick(i.MenuItem));

			Items = new List<MenuListItemViewModel>
			{
				new MenuListItemViewModel(MenuItem.SettingsFavoriteCinemas),
				new MenuListItemViewModel(MenuItem.SettingsInfoServices),
			};
		}

		private async System.Threading.Tasks.Task MenuItemClick(MenuItem menuItem)
		{
			switch (menuItem)
			{
				case MenuItem.SettingsFavoriteCinemas:
					// Opened in logged-in mode.
					await CoreMethods.PushPageModel<FavoriteCinemasViewModel>(new FavoriteCinemaChooserParameters { IsLoggedInMode = true });
					break;
				case MenuItem.SettingsInfoServices:
					await CoreMethods.PushPageModel<InfoServicesViewModel>(true);
					break;
				case MenuItem.SettingsLanguage:
					await CoreMethods.PushPageModel<LanguageSelectorViewModel>(null, true);
					break;
			}
		}
	}
}
