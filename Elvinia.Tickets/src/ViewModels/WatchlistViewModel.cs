/*
 * Runs the watchlist screen: it fetches the watchlist through the account service and builds one
 * flat list from the movie and event groups, each preceded by its header. It also runs an edit
 * mode with multi-selection and deletes items after the user confirms, then refreshes from cache.
 * Each group header view model puts itself into its own header collection only while its group has
 * items, so the list shows headers just for groups that are not empty. Whenever the list or an
 * item's selection changes, the empty state, the select-all flag and the first-header marker are
 * recomputed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using BaseTools.Core.Common;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels
{
    public class WatchlistViewModel : ItemViewModel<Watchlist>
    {
        /// <summary>
        /// Placeholder list used before any data arrives and whenever Data is null;
        /// UpdateWatchlistIsEmpty tells it apart by reference from a real but empty list.
        /// </summary>
        private readonly ObservableCollection<object> DefaultCollection = new ObservableCollection<object>();

        private readonly IAccountService AccountService;

        private bool _isInEditMode;
        private bool _areAllItemsSelected;
        private ObservableCollection<object> _contentList;
        private readonly WatchlistGroupHeaderViewModel _moviesGroup;
        private readonly WatchlistGroupHeaderViewModel _eventsGroup;


        public WatchlistViewModel(IAccountService accountService)
        {
            Settings.UseCache = true;
            Settings.CanShowRefresingErrorInSnackbar = true;
            DataStatus.EmptyPlacehodler.Message = StringResources.Watchlist_NoItems;
            DataStatus.EmptyPlacehodler.Icon = "ic_search_movies.png";
            _contentList = DefaultCollection;
            _moviesGroup = new WatchlistGroupHeaderViewModel(StringResources.Watchlist_MoviesGroupHeader.ToUpper());
            _eventsGroup = new WatchlistGroupHeaderViewModel(StringResources.Watchlist_EventsGroupHeader.ToUpper());

            AccountService = accountService;

            DeleteCommand = new ActionCommand<WatchlistItemViewModel>(Delete);
            DeleteSelectedItemsCommand = new ActionCommand(DeleteSelectedItems);
            UnselectAllCommand = new ActionCommand(() => SelectAll(false));
            SelectAllCommand = new ActionCommand(() => SelectAll(true));
            SwitchToEditModeCommand = new ActionCommand(SwitchToEditMode, SwitchToEditModeCanExecute);
            ItemClickCommand = new ActionCommand<WatchlistItemViewModel>(OnItemClicked);
        }


        public ActionCommand SwitchToEditModeCommand { get; private set; }

        public ActionCommand SelectAllCommand { get; private set; }

        public ActionCommand UnselectAllCommand { get; private set; }

        public ActionCommand<WatchlistItemViewModel> DeleteCommand { get; private set; }

        public ActionCommand DeleteSelectedItemsCommand { get; private set; }

        public ActionCommand<WatchlistItemViewModel> ItemClickCommand { get; private set; }

        /// <summary>
        /// The single editing button binds here: outside edit mode it enters edit mode, inside it
        /// deletes the selected items.
        /// </summary>
        public ICommand CurrentEditingCommand => IsInEditMode? DeleteSelectedItemsCommand : (ICommand)SwitchToEditModeCommand;
        
        /// <summary>
        /// Unlike SwitchToEditModeCanExecute, this also turns false while already in edit mode.
        /// </summary>
        public bool CanSwitchToEditMode => !_isInEditMode && ContentList.Count > 0;

        public bool IsInEditMode
        {
            get => _isInEditMode;
            private set
            {
                // SetProperty returns true only on an actual change, so selections are cleared on
                // every entry into and exit from edit mode, but not on a repeated set.
                if (SetProperty(ref _isInEditMode, value))
                {
                    OnPropertyChanged(nameof(CurrentEditingCommand));
                    OnPropertyChanged(nameof(CanSwitchToEditMode));
                    foreach (var item in WatchlistItems)
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// The getter reads ContentList when it is called, so a query taken before ContentList is
        /// replaced still walks the old collection when enumerated later.
        /// </summary>
        private IEnumerable<WatchlistItemViewModel> WatchlistItems => ContentList.Where(i => i is WatchlistItemViewModel).Cast<WatchlistItemViewModel>();

        public ObservableCollection<object> ContentList
        {
            get => _contentList;
            private set
            {
                // Reference comparison: the handler moves from the old collection to the new one,
                // then the derived state is recomputed at once, since swapping lists raises no
                // CollectionChanged.
                if (_contentList != value)
                {
                    _contentList.CollectionChanged -= OnItemsCollectionChanged;
                    _contentList = value;
                    _contentList.CollectionChanged += OnItemsCollectionChanged;
                    OnPropertyChanged(nameof(ContentList));

                    OnItemsChanged();
                }
            }
        }
        
        public bool AreAllItemsSelected
        {
            get => _areAllItemsSelected;
            private set => SetProperty(ref _areAllItemsSelected, value);
        }
        

        protected override void OnNavigatedToView()
        {
            base.OnNavigatedToView();
            // Subscribed once, however often the view is navigated to.
            AccountService.WatchlistUpdated -= OnWatchlistUpdated;
            AccountService.WatchlistUpdated += OnWatchlistUpdated;
        }

        private void OnWatchlistUpdated(object sender, EventArgs e)
        {
            // The event arguments are ignored; the refresh from the latest cached data is queued
            // onto the main thread.
            Device.BeginInvokeOnMainThread(async () => await TryRefreshViaLatestCacheData());
        }

        public override async Task<Watchlist> PerformRequest(RequestSettings request)
        {
            try
            {
                // The cache mode comes from the request, so cache use is decided by the caller's
                // settings.
                return await AccountService.FetchWatchlist(request.CacheMode);
            }
            catch (Exception ex)
            {
                ex.ToString();
                // Rethrows with the original stack so the base request handling sees the failure.
                throw;
            }
        }

        protected override void OnDataChanged()
        {
            base.OnDataChanged();

            // Captured before ContentList is replaced, so this deferred query still yields the
            // previous item view models and their selection.
            var oldItems = WatchlistItems;

            if (Data != null)
            {
                // Group items are assigned first so each header's collection already holds or
                // lacks the header when the list is built. Example: no movies and two events give
                // [events header, event, event].
                _moviesGroup.GroupItems = Data.Movies;
                _eventsGroup.GroupItems = Data.Events;
                // ConvertItem is passed to the concatenated collection; it wraps WatchlistItem
                // models, while headers pass through unchanged.
                ContentList = new ConcatenatedCollection<object, object>(
                    new IEnumerable<object>[]
                    {
                        _moviesGroup.HeaderCollection,
                        Data.Movies,
                        _eventsGroup.HeaderCollection,
                        Data.Events,
                    }, ConvertItem, null);
            }
            else
            {
                ContentList = DefaultCollection;
            }

            // A refresh creates new item view models, so selections survive only by matching Id
            // with the old ones; selected items that no longer exist are dropped.
            if (IsInEditMode)
            {
                foreach (var oldItem in oldItems.Where(i => i.IsSelected))
                {
                    var newItem = WatchlistItems.FirstOrDefault(i => oldItem.Id == i.Id);
                    if (newItem != null)
                    {
                        newItem.IsSelected = true;
                    }
                }
            }
        }

        protected override void ApplyResults(RequestSettings requestData, RequestToken token, Watchlist data, Exception exception)
        {
            base.ApplyResults(requestData, token, data, exception);
            // Recomputed after the base class has applied the result, so the empty flag reflects
            // the current ContentList.
            UpdateWatchlistIsEmpty();
        }
        
        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnItemsChanged();
        }

        /// <summary>
        /// Runs on every list swap and collection change.
        /// </summary>
        private void OnItemsChanged()
        {
            UpdateWatchlistIsEmpty();
            UpdateSelectionStatus();
            UpdateGroupHeaders();
        }

        private object ConvertItem(object originItem)
        {
            if (originItem is WatchlistItem item)
            {
                var itemViewModel = new WatchlistItemViewModel(item);
                // Each wrapper reports its selection changes so the select-all flag stays current.
                itemViewModel.SelectionChanged += OnItemSelectionChanged;
                return itemViewModel;
            }

            return originItem;
        }

        private void OnItemSelectionChanged(object sender, EventArgs e)
        {
            UpdateSelectionStatus();
        }

        private void UpdateWatchlistIsEmpty()
        {
            SwitchToEditModeCommand.NotifyCanExecuteChanged();
            // Only a real list with no entries counts as empty. Headers count toward Count, but a
            // header is present only while its group has items.
            DataStatus.IsEmpty = ContentList != DefaultCollection && ContentList.Count == 0;
            OnPropertyChanged(nameof(CanSwitchToEditMode));
        }

        private void UpdateGroupHeaders()
        {
            _moviesGroup.IsFirstHeader = false;
            _eventsGroup.IsFirstHeader = false;
            // The cast holds because the filter returns only header view models; when both groups
            // are empty no header is marked.
            var firstHeader = (WatchlistGroupHeaderViewModel)ContentList.FirstOrDefault(i => i is WatchlistGroupHeaderViewModel);
            if (firstHeader != null)
            {
                firstHeader.IsFirstHeader = true;
            }
        }

        private void UpdateSelectionStatus()
        {
            // True when no item is unselected, which includes a list with no items: Any over
            // nothing is false, so the result is true.
            AreAllItemsSelected = !WatchlistItems.Any(i => !i.IsSelected);
        }

        private void SwitchToEditMode()
        {
            IsInEditMode = true;
        }

        private bool SwitchToEditModeCanExecute()
        {
            return ContentList.Count > 0;
        }

        /// <summary>
        /// Back first leaves edit mode, which clears the selection, and only a second back
        /// navigates away.
        /// </summary>
        public override void GoBack(bool isModal = false)
        {
            if (IsInEditMode)
            {
                IsInEditMode = false;
                return;
            }
            
            base.GoBack(isModal);
        }

        private void SelectAll(bool isSelected)
        {
            foreach (var item in WatchlistItems)
            {
                item.IsSelected = isSelected;
            }
        }

        private async Task Delete(WatchlistItemViewModel item)
        {
            await Delete(new[] { item });
        }

        private async Task DeleteSelectedItems()
        {
            // With nothing selected, the delete button only leaves edit mode, with no dialog.
            var items = WatchlistItems.Where(i => i.IsSelected).ToArray();
            if (items.Length == 0)
            {
                IsInEditMode = false;
                return;
            }
            await Delete(items);
        }

        private async Task Delete(WatchlistItemViewModel[] removedItems)
        {
            // Chooses singular or plural dialog texts; a lone item from the swipe or row action
            // gets the singular wording.
            var singleItemDeletion = removedItems.Length <= 1;
            var config = new ConfirmConfig()
            {
                Message = singleItemDeletion ? StringResources.Watchlist_DeleteWarningMessage : StringResources.Watchlist_DeleteItemsWarningMessage,
                Title = singleItemDeletion ? StringResources.Watchlist_DeleteWarningTitle : StringResources.Watchlist_DeleteItemsWarningTitle,
                OkText = StringResources.Common_Yes,
                CancelText = StringResources.Cancel,
            };
            // Cancelling returns before the loading indicator is shown.
            if (!await DialogsService.ConfirmAsync(config))
            {
                return;
            }

            DialogsService.ShowLoading();
            try
            {
                var stringIds = removedItems.Select(i => i.Id).ToList();
                // Analytics are logged only after the server removal succeeds; a failure skips
                // them and goes to the catch.
                await AccountService.RemoveItemsFromWatchlist(stringIds);
                var items = removedItems.Select(it => it.Model).ToList();
                foreach (var item in items.OfType<MovieWatchlistItem>().ToList())
                {
                    AnalyticsService.FirebaseAnalytics.LogMovieWatchListStatusChangedEvent(item.Title, false);
                }

                foreach (var item in items.OfType<EventWatchlistItem>().ToList())
                {
                    AnalyticsService.FirebaseAnalytics.LogEventWatchListStatusChangedEvent(item.Title, false);
                }
                // Edit mode is left before the refresh so the new list is not matched against old
                // selections.
                IsInEditMode = false;
                await TryRefreshViaLatestCacheData();
            }
            catch (Exception ex)
            {
                // Errors are shown only while the view model is still active; otherwise they are
                // dropped.
                if (IsViewModelActive)
                {
                    HandleApiException(ex, ErrorViewType.Alert);
                }
            }
            // Reached on both success and failure, since the catch does not rethrow.
            DialogsService.HideLoading();
        }

        private async Task OnItemClicked(WatchlistItemViewModel item)
        {
            if (IsInEditMode)
            {
                // In edit mode a tap toggles selection instead of navigating.
                item.IsSelected = !item.IsSelected;
            }
            else

            {
                if (item.Model is MovieWatchlistItem movieItem)
                {
                    // An empty ItemId means the movie can no longer be opened, so the user gets an
                    // alert instead.
                    if (string.IsNullOrEmpty(movieItem.ItemId))
                    {
                        await DialogsService.AlertAsync(StringResources.Watchlist_MovieIsNoLongerAvailableMessage);
                        return;
                    }

                    await CoreMethods.PushPageModel<MovieDetailsViewModel>(movieItem.ItemId);
                }

                if (item.Model is EventWatchlistItem eventItem)
                {
                    var @event = eventItem.Entity;
                    // A missing entity or an empty EventId both lead to the unavailable alert;
                    // otherwise the whole entity is passed to the details page.
                    if (string.IsNullOrEmpty(@event?.EventId))
                    {
                        await DialogsService.AlertAsync(StringResources.Watchlist_EventIsNoLongerAvailableMessage);
                        return;
                    }
                    
                    await CoreMethods.PushPageModel<EventDetailsViewModel>(@event);
                }
            }
        }
    }

    /// <summary>
    /// Group header whose HeaderCollection holds either nothing or the header itself, letting the
    /// header appear in a concatenated list only while its group has items.
    /// </summary>
    public class WatchlistGroupHeaderViewModel : ObservableObject
    {
        public WatchlistGroupHeaderViewModel(string groupName)
        {
            HeaderCollection = new ObservableCollection<object>();
            Name = groupName;
        }

        private IList _groupItems;
        private bool _isFirstHeader;
        /// <summary>
        /// Starts empty with an empty HeaderCollection, so the two agree before any group items are
        /// assigned.
        /// </summary>
        private bool _isEmpty = true;

        public bool IsFirstHeader
        {
            get => _isFirstHeader;
            set => SetProperty(ref _isFirstHeader, value);
        }

        public IList GroupItems
        {
            get => _groupItems;
            set
            {
                if (_groupItems != value)
                {
                    // Only observable lists are tracked; with a plain IList the empty state is
                    // computed once, on assignment.
                    if (_groupItems is INotifyCollectionChanged oldNotifyCollection)
                    {
                        oldNotifyCollection.CollectionChanged -= OnCollectionChanged;
                    }
                    _groupItems = value;
                    OnPropertyChanged(nameof(GroupItems));
                    if (_groupItems is INotifyCollectionChanged notifyCollection)
                    {
                        notifyCollection.CollectionChanged += OnCollectionChanged;
                    }
                    UpdateEmptyState();
                }
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateEmptyState();
        }

        public bool IsEmpty
        {
            get => _isEmpty;
            private set
            {
                // Add runs only on a change from empty to non-empty, so the header never appears
                // twice in its collection.
                if (SetProperty(ref _isEmpty, value))
                {
                    if (_isEmpty)
                    {
                        HeaderCollection.Remove(this);
                    }
                    else
                    {
                        HeaderCollection.Add(this);
                    }
                }
            }
        }

        public void UpdateEmptyState()
        {
            // A null list counts the same as a list with zero items.
            IsEmpty = GroupItems == null || GroupItems.Count == 0;
        }

        public string Name { get; set; }

        public ObservableCollection<object> HeaderCollection { get; private set; }
    }
}
