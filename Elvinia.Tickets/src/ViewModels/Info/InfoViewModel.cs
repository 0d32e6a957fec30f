/*
 * Backs the information screen: a fixed list of seven menu rows, a command for taps and a version
 * line. ItemSelectedCommand passes the tapped row's MenuItem to MenuItemClick, which pushes the
 * matching page model onto the navigation stack.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;

namespace Elvinia.Tickets.ViewModels.Info
{
  /// <summary>
  /// The information menu, with the app version under it.
  /// </summary>
  public class InfoViewModel : ViewModelBase
  {
    public ICommand ItemSelectedCommand { get; }

    public List<MenuListItemViewModel> Items { get; }

    public string AppVersionText { get; }

    public InfoViewModel(IApplicationInfoService applicationInfoService)
    {
      // The command expects the tapped row as its parameter and reads its MenuItem without a null
      // check.
      ItemSelectedCommand = new ActionCommand<MenuListItemViewModel>(i => MenuItemClick(i.MenuItem));

      // The order of this list is the order in which the rows are shown.
      Items = new List<MenuListItemViewModel>
      {
        new MenuListItemViewModel(MenuItem.InfoBonusCard),
        new MenuListItemViewModel(MenuItem.InfoHelp),
        new MenuListItemViewModel(MenuItem.InfoFeedback),
        new MenuListItemViewModel(MenuItem.InfoLegalInfo),
        new MenuListItemViewModel(MenuItem.InfoImpressum),
        new MenuListItemViewModel(MenuItem.InfoB2BContact),
        new MenuListItemViewModel(MenuItem.InfoDeveloper),
      };

      // Info_AppVersion is used as a composite format: {0} receives Version and {1} BuildNumber.
      AppVersionText = string.Format(StringResources.Info_AppVersion, applicationInfoService.Version, applicationInfoService.BuildNumber);
    }

    private async Task MenuItemClick(MenuItem menuItem)
    {
      // A row without a case here does nothing when tapped. A row added to Items also needs a
      // case, and its page model needs a page named after it under Views.
      switch (menuItem)
      {
        case MenuItem.InfoBonusCard:
          await CoreMethods.PushPageModel<InfoBonusCardViewModel>();
          break;
        case MenuItem.InfoHelp:
          await CoreMethods.PushPageModel<InfoHelpViewModel>();
          break;
        case MenuItem.InfoFeedback:
          await CoreMethods.PushPageModel<InfoFeedbackViewModel>();
          break;
        case MenuItem.InfoLegalInfo:
          await CoreMethods.PushPageModel<InfoLegalInfoViewModel>();
          break;
        case MenuItem.InfoImpressum:
          await CoreMethods.PushPageModel<InfoImpressumViewModel>();
          break;
        case MenuItem.InfoB2BContact:
          await CoreMethods.PushPageModel<InfoB2BContactViewModel>();
          break;
        case MenuItem.InfoDeveloper:
          await CoreMethods.PushPageModel<InfoDeveloperViewModel>();
          break;
      }
    }
  }
}
