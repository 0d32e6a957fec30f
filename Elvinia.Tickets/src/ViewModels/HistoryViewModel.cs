/*
 * Loads the account's history for the list screen and opens an entry's details.
 * CollectionViewModel drives the loading. This class supplies the request, the conversion of each
 * HistoryItem into a HistoryItemViewModel, and navigation to HistoryDetailsViewModel.
 */
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elvinia.Tickets.ViewModels
{
    public class HistoryViewModel : CollectionViewModel<HistoryItem, HistoryItemViewModel>
    {
        protected readonly IAccountService AccountService;

        public HistoryViewModel(IAccountService accountService)
        {
            AccountService = accountService;

            Settings.CanShowRefresingErrorInSnackbar = true;

            // Initial loading and auto-refresh are both switched off here, so these settings do
            // not start a load by themselves.
            Settings.AutoLoading.CanLoadInitially = false;
            Settings.AutoLoading.CanAutoRefresh = false;

            DataStatus.EmptyPlacehodler.Message = StringResources.History_NoHistory;
            DataStatus.EmptyPlacehodler.Icon = "ic_search_movies.png";
        }

        public override async Task<ICollection<HistoryItem>> PerformRequest(CollectionRequestSettings request)
        {
            // The request settings are ignored, and GetHistory is always called with null.
            return await AccountService.GetHistory(null);
        }

        protected override HistoryItemViewModel ConvertItem(HistoryItem item)
        {
            return new HistoryItemViewModel(item);
        }

        protected override async Task OpenItemAsync(HistoryItemViewModel item)
        {
            // The raw model is passed as init data, which HistoryDetailsViewModel.Init casts back
            // to HistoryItem.
            await CoreMethods.PushPageModel<HistoryDetailsViewModel>(item.Model, false, true);
        }
    }
}
