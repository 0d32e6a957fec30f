/*
 * Lists the user's notifications page by page, using the cache. The SelectorViewModel owns edit
 * mode and the selection, and it gets the Items list after every change. Its events drive
 * CurrentEditingCommand and CanMarkAsRead. A tap outside edit mode reaches OpenNotification
 * through ItemClickedExternalCommand. The service's NotificationsChanged is handled only between
 * navigating to and from the view. Marking as read and deleting run through ExecuteActionSafe and
 * leave edit mode only when the request succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.CinemaDetails;
using Elvinia.Tickets.ViewModels.Common;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels
{
    /// <summary>
    /// The user's notifications, paged. Outside edit mode a tap marks a notification read and opens
    /// the movie, event or cinema it is about; in edit mode taps select, and the selection can be
    /// marked read or deleted.
    /// </summary>
    public class NotificationsViewModel : CollectionViewModel<Notification>
    {
        private readonly INotificationService NotificationService;

        /// <summary>
        /// Raised before notifications are deleted, so the page can scroll to the top.
        /// </summary>
        public event EventHandler DeletionStarted;

        public NotificationsViewModel(INotificationService notificationService, ISnackbarService snackbarService) : base(snackbarService)
        {
            NotificationService = notificationService;

            PageName = StringResources.MyAccount_Notifications;
            Settings.UseCache = true;
            Settings.CanShowRefresingErrorInSnackbar = true;
            DataStatus.EmptyPlacehodler.Message = StringResources.Notifications_NoNotifications;
            DataStatus.EmptyPlacehodler.Icon = "ic_search_movies.png";

            // Selection is tracked by notification Id, so reloaded copies of the same notification
            // match.
            Selector = new SelectorViewModel
            {
                IdEvaluator = i => ((Notification)i).Id,
                ItemClickedExternalCommand = new ActionCommand<Notification>(OpenNotification),
            };
            // Entering or leaving edit mode swaps the bar button's command and re-evaluates
            // CanMarkAsRead.
            Selector.PropertyChanged += OnSelectorPropertyChanged;
            // Every selection change may add or remove an unread item, so CanMarkAsRead is
            // re-raised.
            Selector.SelectionChanged += (sender, args) => OnPropertyChanged(nameof(CanMarkAsRead));

            // A single-row delete takes the SelectableItem, unwraps its Data and goes through the
            // same Delete as a multi-selection.
            DeleteCommand = new ActionCommand<SelectableItem>(item => Delete(new List<Notification> { (Notification)item.Data }));
            DeleteSelectedCommand = new ActionCommand(DeleteSelected);
            MarkAsReadCommand = new ActionCommand(MarkSelectedAsRead);
        }

        public SelectorViewModel Selector { get; }

        public ActionCommand<SelectableItem> DeleteCommand { get; }

        public ActionCommand DeleteSelectedCommand { get; }

        public ActionCommand MarkAsReadCommand { get; }

        /// <summary>
        /// The navigation bar button: it turns edit mode on, and in edit mode deletes the selection.
        /// </summary>
        public ICommand CurrentEditingCommand => Selector.IsInEditMode ? DeleteSelectedCommand : (ICommand)Selector.TurnEditModeOnCommand;

        /// <summary>
        /// False with nothing selected or when every selected notification is already read.
        /// </summary>
        public bool CanMarkAsRead => SelectedNotifications.Any(n => !n.IsRead);

        private IEnumerable<Notification> SelectedNotifications => Selector.SelectedItems.Cast<Notification>();

        protected override async Task<CollectionResponse<Notification>> PerformRequestWithTotalDataCount(CollectionRequestSettings request)
        {
            // The request's cache mode and page range are passed straight to the service, which
            // also supplies the total count for paging.
            return await NotificationService.FetchNotifications(request.CacheMode, request.Range);
        }

        protected override void OnItemsChanged()
        {
            base.OnItemsChanged();
            // Each load or new page is handed to the selector, so selection and taps act on the
            // current items.
            Selector.Items = Items;
        }

        protected override void OnNavigatedToView()
        {
            base.OnNavigatedToView();
            // Subscribed only while the page is shown and removed in OnNavigatedFromView, so a
            // hidden page does not reload.
            NotificationService.NotificationsChanged += OnNotificationsChanged;
        }

        protected override void OnNavigatedFromView()
        {
            base.OnNavigatedFromView();
            NotificationService.NotificationsChanged -= OnNotificationsChanged;
        }

        public override void GoBack(bool isModal = false)
        {
            // In edit mode back only leaves edit mode.
            if (Selector.IsInEditMode)
            {
                Selector.IsInEditMode = false;
                return;
            }

            base.GoBack(isModal);
        }

        private void OnNotificationsChanged(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Read flags may have changed, so CanMarkAsRead is re-raised after the cached
                // reload.
                await RefreshViaLatestCacheData();
                OnPropertyChanged(nameof(CanMarkAsRead));
            });
        }

        private void OnSelectorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectorViewModel.IsInEditMode))
            {
                OnPropertyChanged(nameof(CurrentEditingCommand));
                OnPropertyChanged(nameof(CanMarkAsRead));
            }
        }

        private async Task OpenNotification(Notification notification)
        {
            // The local IsRead flag is set only after the server call succeeds.
            if (!notification.IsRead)
            {
                try
                {
                    await NotificationService.MarkAsRead(new[] { notification.Id });
                    notification.IsRead = true;
                    AnalyticsService.FirebaseAnalytics.LogNotificationIsReadEvent();
                }
                catch (Exception)
                {
                    // It stays unread; opening it does not depend on that.
                }
            }

            // Movie, event and cinema details all receive the notification's SubjectId as the Id
            // to load.
            var details = new PushNotificationDetailsViewModel { Id = notification.SubjectId };
            switch (notification.Kind)
            {
                case NotificationKind.Movie:
                    await CoreMethods.PushPageModel<MovieDetailsViewModel>(details);
                    break;
                case NotificationKind.Event:
                    await CoreMethods.PushPageModel<EventDetailsViewModel>(details);
                    break;
                case NotificationKind.Cinema:
                    await CoreMethods.PushPageModel<CinemaDetailsViewModel>(details);
                    break;
                // A general notification has nothing to open; its row shows all of it.
            }
        }

        private async Task MarkSelectedAsRead()
        {
            // The list is a snapshot of the selection. For example, with 5 selected of which 2 are
            // unread, only those 2 Ids are sent and the analytics count is 2.
            var unread = SelectedNotifications.Where(n => !n.IsRead).ToList();
            if (unread.Count == 0)
            {
                return;
            }

            await ExecuteActionSafe(async () =>
            {
                await NotificationService.MarkAsRead(unread.Select(n => n.Id));
                unread.ForEach(n => n.IsRead = true);
                AnalyticsService.FirebaseAnalytics.LogNotificationsAreMarkedAsReadEvent(unread.Count);
                // Inside the safe action, so a failed request keeps edit mode and the selection.
                Selector.IsInEditMode = false;
            });
        }

        private async Task DeleteSelected()
        {
            var selected = SelectedNotifications.ToList();
            // With an empty selection the bar button just leaves edit mode, without a request.
            if (selected.Count == 0)
            {
                Selector.IsInEditMode = false;
                return;
            }

            await Delete(selected);
        }

        private async Task Delete(List<Notification> notifications)
        {
            // Raised before the request, so it fires even when the deletion then fails.
            DeletionStarted?.Invoke(this, EventArgs.Empty);

            await ExecuteActionSafe(async () =>
            {
                // Edit mode is left only after the service call returns without error.
                await NotificationService.Delete(notifications);
                Selector.IsInEditMode = false;
                // Reloaded from the server, since deleted items from later pages are not in the
                // cached list the service updates.
                await LoadData(TimeSpan.Zero, true);
            });
        }
    }
}
