/*
 * Registers the device for push notifications through the cross-platform plugin, keeps the plugin
 * token and backend subscription id in settings, and passes received or opened notifications to
 * the notification service when a user is logged in. A private TokenState tracks progress from no
 * token, to a token held locally, to a token registered on the backend. EnableNotifications
 * advances that state under an async lock, while DisableNotifications and RefreshToken reset it.
 * Plugin errors are parked in a field and rethrown by the polling loop that requests the token.
 */
using System;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Data.SharedPreferences;
using Plugin.PushNotification;
using Xamarin.Forms;
using BaseTools.Core.Threading;
using System.Collections.Generic;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Services
{
    /// <summary>
    /// Carries the plugin's error type so callers can tell a denied permission from other failures.
    /// </summary>
    public class PushNotificationException : Exception
    {
        public PushNotificationException(PushNotificationErrorType errorType)
        {
            ErrorType = errorType;
        }

        public PushNotificationException(PushNotificationErrorType errorType, string message) : base(message)
        {
            ErrorType = errorType;
        }

        public PushNotificationErrorType ErrorType { get; set; }
    }

    public class PushNotificationService : IPushNotificationService
    {
        private readonly IElviniaApiService _apiService;
        private readonly IPushNotification _notificationManager;
        private readonly INotificationService _notificationService;
        private readonly IAccountService _accountService;
        private readonly IElviniaAnalyticsService _analyticsService;

        /// <summary>
        /// Serialises enabling, disabling and refreshing, so only one of them changes Status and
        /// the stored tokens at a time.
        /// </summary>
        private readonly AsyncLock _asyncLocker = new AsyncLock();

        /// <summary>
        /// Set by the plugin's error event. RequestToken's polling loop watches it, then rethrows
        /// and clears it.
        /// </summary>
        private PushNotificationException _pendedException;

        /// <summary>
        /// True while RequestToken runs, so refresh events raised by that registration don't start
        /// a second refresh.
        /// </summary>
        private bool _isTokenRequesting;

        public PushNotificationService(IElviniaApiService apiService,
            INotificationService notificationService, IAccountService accountService, IElviniaAnalyticsService analyticsService)
        {
            _notificationService = notificationService;
            _apiService = apiService;
            _accountService = accountService;
            _analyticsService = analyticsService;

            _notificationManager = CrossPushNotification.Current;
            _notificationManager.OnTokenRefresh += OnTokenRefresh;
            _notificationManager.OnNotificationError += OnNotificationError;
            _notificationManager.OnNotificationReceived += OnNotificationReceived;
            _notificationManager.OnNotificationOpened += OnNotificationOpened;
        }

        private void OnNotificationOpened(object source, PushNotificationResponseEventArgs e)
        {
            if (_accountService.IsLoggedIn)
            {
                var notification = ConvertToNotification(e?.Data);

                if (notification != null)
                {
                    // Marking as read is posted to the main thread, while the analytics event is
                    // logged at once on the calling thread.
                    Device.BeginInvokeOnMainThread(() => { _notificationService.MarkAsRead(new[] { notification.Id }); });
                    _analyticsService.FirebaseAnalytics.LogNotificationIsReadEvent();
                }
            }
        }

        private void OnNotificationReceived(object source, PushNotificationDataEventArgs e)
        {
            if (_accountService.IsLoggedIn)
            {
                var notification = ConvertToNotification(e?.Data);

                if (notification != null)
                {
                    Device.BeginInvokeOnMainThread(() => { _notificationService.HandleNotificationReceived(notification); });
                }
            }
        }

        /// <summary>
        /// Builds a Notification from the payload and returns null when the payload or a numeric id
        /// is missing. The other fields are optional strings. For example, an id of "42" with no
        /// send_datetime gives Id 42 and a SentDate of the current time.
        /// </summary>
        private static Notification ConvertToNotification(IDictionary<string, object> parameters)
        {
            if (parameters == null)
            {
                return null;
            }

            parameters.TryGetValue("id",  out var idValue);

            if (idValue == null || !int.TryParse(idValue.ToString(), out int id))
            {
                return null;
            }
            
            parameters.TryGetValue("subject", out var subjectIdValue);
            parameters.TryGetValue("type", out var typeValue);
            parameters.TryGetValue("image", out var imageValue);
            parameters.TryGetValue("title", out var titleValue);
            parameters.TryGetValue("body", out var bodyValue);
            parameters.TryGetValue("send_datetime", out var sentDateValue);

            var sentDateString = sentDateValue?.ToString();

            var notification = new Notification
            {
                Id = id,
                Image = imageValue != null ? imageValue.ToString() : null,
                KindString = typeValue != null ? typeValue.ToString() : null,
                Message = bodyValue != null ? bodyValue.ToString() : null,
                Title = titleValue != null ? titleValue.ToString() : null,
                SubjectId = subjectIdValue != null ? subjectIdValue.ToString() : null,
                SentDate = DateTimeOffset.Now,
            };

            // A missing or unparsable send_datetime leaves SentDate at the local current time.
            if (!string.IsNullOrEmpty(sentDateString) && DateTimeOffset.TryParse(sentDateString, out var sentDate))
            {
                notification.SentDate = sentDate;
            }

            return notification;
        }

        private void OnNotificationError(object source, PushNotificationErrorEventArgs e)
        {
            _pendedException = new PushNotificationException(e.Type, e.Message);
        }

        private async void OnTokenRefresh(object source, PushNotificationTokenEventArgs e)
        {
            // Refreshes arriving while a token is already being requested are dropped.
            if (_isTokenRequesting)
            {
                return;
            }

            await RefreshToken();
        }

        /// <summary>
        /// TokenUnknown means no usable token. TokenActualLocal means a token is stored but not yet
        /// confirmed on the backend. TokenActualOnBackend means the backend subscription matches
        /// the stored token.
        /// </summary>
        private enum TokenState
        {
            TokenUnknown,
            TokenActualLocal,
            TokenActualOnBackend
        }

        public bool IsEnabled => Settings.IsPushNotificationsEnabled;

        private TokenState Status { get; set; }

        /// <summary>
        /// Brings the token state in line with the saved enabled flag. Every exception is
        /// swallowed, so a failed startup registration leaves Status wherever the failing step left
        /// it.
        /// </summary>
        public async Task Initialize(bool forceUpdateBackendToken = false)
        {
            try
            {
                if (IsEnabled)
                {
                    Status = TokenState.TokenUnknown;
                    await EnableNotifications(forceUpdateBackendToken);
                }
                else
                {
                    Status = TokenState.TokenActualOnBackend;
                    await DisableNotifications();
                    Status = TokenState.TokenUnknown;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Does nothing in this class; it is virtual so a platform subclass can open the system
        /// settings.
        /// </summary>
        public virtual Task LaunchSystemNotificationSettings()
        {
            return Task.FromResult(false);
        }

        public async Task ChangeIsEnabled(bool isEnabled)
        {
            if (isEnabled)
            {
                await EnableNotifications();
            }
            else
            {
                await DisableNotifications();
            }
        }

        public async Task EnableNotifications(bool forceUpdateBackendToken = false)
        {
            try
            {
                using (await _asyncLocker.LockAsync())
                {
                    // TokenActualOnBackend has no case, so forceUpdateBackendToken only takes
                    // effect when the state is not yet on the backend. Initialize resets the state
                    // first for that reason.
                    switch (Status)
                    {
                        case TokenState.TokenUnknown:
                            await RequestToken();
                            await SendTokenToBackend(forceUpdateBackendToken);
                            break;
                        case TokenState.TokenActualLocal:
                            await SendTokenToBackend(forceUpdateBackendToken);
                            break;
                    }
                }

                // The enabled flag is saved only once the backend holds the token.
                if (Status == TokenState.TokenActualOnBackend)
                {
                    Settings.IsPushNotificationsEnabled = true;
                }
            }
            catch (PushNotificationException e)
            {
                // A denied permission turns the saved setting off before the exception propagates.
                // Other push errors leave the setting unchanged.
                if (e.ErrorType == PushNotificationErrorType.PermissionDenied)
                {
                    Settings.IsPushNotificationsEnabled = false;
                }

                throw;
            }
        }

        public Task DisableNotifications()
        {
            return DisableNotifications(shouldDisableNotificationInSetting: true);
        }

        private async Task DisableNotifications(bool shouldDisableNotificationInSetting)
        {
            using (await _asyncLocker.LockAsync())
            {
                // Runs before the settings below are erased, because it reads the remote token and
                // registration id from them.
                DisableTokenOnBackend();
                Status = TokenState.TokenUnknown;
                Settings.PushNotificationRegistrationId = string.Empty;
                Settings.PushNotificationToken = string.Empty;
                Settings.PushNotificationRemoteToken = string.Empty;
                _notificationManager.UnregisterForPushNotifications();
                // RefreshToken-style resets and the public DisableNotifications differ only here:
                // the user's enabled flag is cleared only when asked.
                if (shouldDisableNotificationInSetting)
                {
                    Settings.IsPushNotificationsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Forgets the local token, then re-runs Initialize, which requests a new token if
        /// notifications are enabled. Initialize runs after the lock is released because
        /// EnableNotifications takes the same lock.
        /// </summary>
        public async Task RefreshToken()
        {
            using (await _asyncLocker.LockAsync())
            {
                Status = TokenState.TokenUnknown;
                Settings.PushNotificationToken = string.Empty;
            }

            await Initialize();
        }

        private async Task RequestToken()
        {
            _isTokenRequesting = true;
            try
            {
                _pendedException = null;
                // Polls every 500 ms until the plugin has a token or has reported an error, for at
                // most 30 seconds; no token by then is a failed registration.
                _notificationManager.RegisterForPushNotifications();
                var deadline = DateTime.UtcNow.AddSeconds(30);
                await Task.Run(async () =>
                {
                    while (string.IsNullOrEmpty(_notificationManager.Token) && _pendedException == null && DateTime.UtcNow < deadline)
                    {
                        await Task.Delay(500);
                    }
                });
                // A plugin error takes priority over a token that may have arrived at the same
                // time.
                if (_pendedException != null)
                {
                    var error = _pendedException;
                    _pendedException = null;
                    throw error;
                }

                var token = _notificationManager.Token;
                if (string.IsNullOrEmpty(token))
                {
                    // The loop can end with neither token nor error only when the 30-second
                    // deadline has passed.
                    throw new PushNotificationException(PushNotificationErrorType.RegistrationFailed);
                }

                Settings.PushNotificationToken = token;
                Status = TokenState.TokenActualLocal;
            }
            finally
            {
                _isTokenRequesting = false;
            }
        }

        /// <summary>
        /// Throws and resets Status when no local token is stored. Otherwise it contacts the
        /// backend only when the token differs from the last one sent, no registration id is saved,
        /// or forceUpdate is set. For example, a refreshed token with a saved id goes through an
        /// update, while a missing id creates a new subscription.
        /// </summary>
        private async Task SendTokenToBackend(bool forceUpdate)
        {
            if (string.IsNullOrEmpty(Settings.PushNotificationToken))
            {
                Status = TokenState.TokenUnknown;
                throw new ApiException("Token isn't loaded correctly", ErrorKind.Unknown);
            }

            var registrationId = Settings.PushNotificationRegistrationId;

            if ((Settings.PushNotificationRemoteToken != Settings.PushNotificationToken ||
                 string.IsNullOrEmpty(registrationId)) || forceUpdate)
            {
                var platformId = Device.RuntimePlatform;
                // The token sent is read from the plugin at this moment, not from settings.
                var notificationToken = CrossPushNotification.Current.Token;
                var updateToken = !string.IsNullOrEmpty(registrationId);
                if (updateToken)
                {
                    try
                    {
                        await _apiService.UpdateSubscriptionToPushNotifications(registrationId, notificationToken);
                    }
                    catch
                    {
                        // A failed update falls back to a new subscription, whose Uuid replaces
                        // the saved registration id.
                        updateToken = false;
                    }
                }

                if (!updateToken)
                {
                    registrationId = (await _apiService.SubscribeToPushNotifications(platformId, notificationToken)).Uuid;
                    Settings.PushNotificationRegistrationId = registrationId;
                }

                // Recording the token sent lets the next call skip the backend when nothing has
                // changed.
                Settings.PushNotificationRemoteToken = notificationToken;
            }

            Status = TokenState.TokenActualOnBackend;
        }

        private async Task DisableTokenOnBackend()
        {
            // Unsubscribes only when both a remote token and a registration id are saved.
            if (!string.IsNullOrEmpty(Settings.PushNotificationRemoteToken) &&
                !string.IsNullOrEmpty(Settings.PushNotificationRegistrationId))
            {
                await _apiService.UnsubscribeFromPushNotifications(Settings.PushNotificationRegistrationId);
            }
        }
    }
}
