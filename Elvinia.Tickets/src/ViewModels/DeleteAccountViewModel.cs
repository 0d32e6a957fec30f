/*
 * Shows the user's bonus balance before account deletion and runs the deletion itself. The base
 * ItemViewModel calls PerformRequest to load the balance into Data. OnDataChanged then republishes
 * every property derived from it. The delete command asks for confirmation first, and its wording
 * depends on IsBonusCardActive. It reads the user's email, deletes the account and shows a
 * snackbar naming that email. An ApiException hides the loading indicator and is shown as an
 * alert; other exceptions are not caught here.
 */
using Acr.UserDialogs;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels
{
  public class DeleteAccountViewModel : ItemViewModel<BonusBalance>
  {
    #region Services

    protected readonly IAccountService AccountService;
    protected readonly ISnackbarService SnackbarService;

    #endregion Services

    #region Construction

    public DeleteAccountViewModel(
      IAccountService accountService,
      ISnackbarService snackbarService)
    {
      AccountService = accountService;
      SnackbarService = snackbarService;

      DeleteAccountCommand = new ActionCommand(DeleteAccount);
    }

    #endregion Construction

    #region Properties

    #region Commands

    public ICommand DeleteAccountCommand { get; }

    #endregion Commands

    private BonusCardType BonusCardType => Data?.CardType ?? default;   //Карта бонусных баллов
    /// <summary>
    /// True only with a card type other than None and at least one positive amount: no tickets and
    /// no points but a card balance of 0.5 still counts.
    /// </summary>
    public bool IsBonusCardActive =>                                    //Нужно ли подтверждение при удалении акканута - существует ли карта
      BonusCardType != BonusCardType.None &&
      (FreeTicketsCount > 0 || BonusPoints > 0 || BonusCardBalance > 0);

    #region States

    /// <summary>
    /// Ends with a colon when the bonus details follow, and with a period otherwise.
    /// </summary>
    public string WarningMessage => $"{Resources.StringResources.DeleteAccount_WarningMessage}{(IsBonusCardActive ? ':' : '.')}";
    public int FreeTicketsCount => Data?.FreeTickets ?? 0;  //Количество бонусных билетов
    public int BonusPoints => Data?.BonusPoints ?? 0;       //Количество бонусных баллов
    public float BonusCardBalance => Data?.CardBalance ?? 0;//Количество денег на счету карты

    #endregion States

    #endregion Properties

    #region Methods

    public override async Task<BonusBalance> PerformRequest(RequestSettings request) //Получение количества бонусов пользователя
    {
      return await AccountService.GetBonusBalance();
    }

    protected override void OnDataChanged()
    {
      base.OnDataChanged();

      // All these properties are computed from Data, so each one has to be raised again whenever
      // Data changes.
      OnPropertyChanged(nameof(BonusCardType));
      OnPropertyChanged(nameof(IsBonusCardActive));
      OnPropertyChanged(nameof(WarningMessage));
      OnPropertyChanged(nameof(FreeTicketsCount));
      OnPropertyChanged(nameof(BonusPoints));
      OnPropertyChanged(nameof(BonusCardBalance));
    }

    private async Task DeleteAccount()
    {
      var deleteAccountTitle = StringResources.DeleteAccount_ConfirmTitle;
      var confirmConfig = new ConfirmConfig
      {
        Title = deleteAccountTitle,
        Message = IsBonusCardActive
        ? StringResources.DeleteAccount_BonusCardConfirmMessage
        : StringResources.DeleteAccount_ConfirmMessage,
        OkText = StringResources.DeleteAccount_ConfirmOk,
        CancelText = StringResources.DeleteAccount_ConfirmCancel
      };

      if (await DialogsService.ConfirmAsync(confirmConfig))
      {
        DialogsService.ShowLoading();
        try
        {
          // The email is read before the delete call so the confirmation snackbar can name it; a
          // null user leaves it null.
          var user = await AccountService.GetUser();
          var email = user?.Email;
          await AccountService.DeleteAccount();

          DialogsService.HideLoading();
          SnackbarService.ShowSnackbar(
            string.Format(StringResources.DeleteAccount_ToastMessage, email),
            App.MainRedColor,
            true,
            4500);
        }
        catch (ApiException ex)
        {
          // The loading indicator is hidden on this path too, before the alert is shown.
          DialogsService.HideLoading();
          HandleApiException(ex, ErrorViewType.Alert);
        }
      }
    }

    #endregion Methods
  }
}
