/*
 * Turns app actions into named analytics events and forwards them to the injected backend. Screen
 * views are either looked up by key in the screen-name table or passed by name, then given a
 * prefix and an optional parameter suffix before being logged as plain events. Each event method
 * picks one constant event name and, where relevant, packs its details into string-valued
 * parameters, converting numbers and booleans to text. Several methods log nothing when their name
 * or title argument is null or empty.
 */
using System.Collections.Generic;
using System.Linq;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Helpers;

namespace Elvinia.Tickets.Services
{
    public class FirebaseAnalytics
    {
        /// <summary>
        /// These strings are passed to the backend verbatim as event names, so changing one changes
        /// what gets recorded.
        /// </summary>
        private const string TicketsBoughtEvent = "Tickets_bought";
        private const string ReservationEvent = "Reservation";
        private const string ManualCancellationOfReservationEvent = "Manual_cancellation_of_reservation";
        private const string ReservedTicketsAreBoughtEvent = "Reserved_tickets_are_bought";
        private const string CinemaWasAddedToFavoritesEvent = "Cinema_was_added_to_favorites";
        private const string CinemaWasRemovedFromFavoritesEvent = "Cinema_was_removed_from_favorites";
        private const string MovieIsAddedToWatchListEvent = "Movie_is_added_to_Watch_list";
        private const string MovieIsRemovedFromWatchListEvent = "Movie_is_removed_from_Watch_list";
        private const string EventIsAddedToatchListEvent = "Event_is_added_to_Watch_list";
        private const string EventIsRemovedFromWatchListEvent = "Event_is_removed_from_Watch_list";
        private const string ExportToExternalWalletAppEvent = "Export_to_external_wallet_app";
        private const string RechargeOfBonusCardEvent = "Recharge_of_Bonus_Card";
        private const string AccountWasCreatedEvent = "Account_was_created";
        private const string SearchSessionEvent = "Search_session";
        private const string UserUpdatesFieldInPersonalDataEvent = "User_updates_field_in_Personal_data";
        private const string UserIsLoggedInEvent = "User_is_logged_in";
        private const string CertainCinemaDetailsOpenedEvent = "Certain_Cinema_Details_opened";
        private const string FavoriteGenresAreUpdatedEvent = "Favorite_genres_are_updated";
        private const string NotificationIsReadEvent = "Notification_is_read";
        private const string NotificationsAreMarkedAsReadEvent = "Notifications_are_marked_as_read";

        public FirebaseAnalytics(IFirebaseAnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
        }

        #region Screen names

        /// <summary>
        /// Shortcut for the two-argument overload with no parameter, so the screen is logged under
        /// its mapped name alone.
        /// </summary>
        public void LogScreen(string screenKey)
        {
            LogScreen(screenKey, null);
        }

        public void LogScreen(string screenKey, string parameter)
        {
            // Keys missing from AnalyticsConstants.ScreenNames are ignored without logging, so a
            // new screen needs an entry there before it is recorded.
            if (AnalyticsConstants.ScreenNames.TryGetValue(screenKey, out var screenName))
                LogScreenInternal(screenName, parameter);
        }

        /// <summary>
        /// Skips the lookup table and uses screenName as given, still applying the prefix and the
        /// blank-name check in LogScreenInternal.
        /// </summary>
        public void LogScreenWithName(string screenName, string parameter = null)
        {
            LogScreenInternal(screenName, parameter);
        }

        #endregion

        #region Events

        /// <summary>
        /// Records the payment method as bonus card or credit card, and the ticket count as text,
        /// e.g. 3 becomes "3".
        /// </summary>
        public void LogSuccessfulPaymentEvent(PaymentType paymentType, bool isBonusCard, int ticketsCount)
        {
            var eventData = new Dictionary<string, string>
            {
                [AnalyticsConstants.PaymentService] = isBonusCard ? AnalyticsConstants.BonusCard : AnalyticsConstants.CreditCard,
                [AnalyticsConstants.TicketsCount] = $"{ticketsCount}"
            };
            
            // Sale, option and sale-of-option payments map to three different events; any other
            // PaymentType value logs nothing.
            switch (paymentType)
            {
                case PaymentType.B2CSaleTickets:
                    _analyticsService.LogEvent(TicketsBoughtEvent, eventData);
                    break;
                case PaymentType.B2COptionTickets:
                    _analyticsService.LogEvent(ReservationEvent, eventData);
                    break;
                case PaymentType.B2CSaleOptionTickets:
                    _analyticsService.LogEvent(ReservedTicketsAreBoughtEvent, eventData);
                    break;
            }
        }

        public void LogManualCancellationOfReservationEvent()
        {
            _analyticsService.LogEvent(ManualCancellationOfReservationEvent);
        }

        public void LogCinemaFavoriteStatusChangedEvent(string cinemaName, bool isAdded)
        {
            // Null or empty names return early so no event with a blank cinema name is sent; the
            // watch-list methods below use the same guard.
            if (string.IsNullOrEmpty(cinemaName))
                return;

            if (isAdded)
                _analyticsService.LogEvent(CinemaWasAddedToFavoritesEvent, AnalyticsConstants.CinemaName, cinemaName);
            else
                _analyticsService.LogEvent(CinemaWasRemovedFromFavoritesEvent, AnalyticsConstants.CinemaName, cinemaName);
        }

        public void LogMovieWatchListStatusChangedEvent(string movieTitle, bool isAdded)
        {
            if (string.IsNullOrEmpty(movieTitle))
                return;

            if (isAdded)
                _analyticsService.LogEvent(MovieIsAddedToWatchListEvent, AnalyticsConstants.MovieTitle, movieTitle);
            else
                _analyticsService.LogEvent(MovieIsRemovedFromWatchListEvent, AnalyticsConstants.MovieTitle, movieTitle);
        }

        public void LogEventWatchListStatusChangedEvent(string eventTitle, bool isAdded)
        {
            if (string.IsNullOrEmpty(eventTitle))
                return;

            if (isAdded)
                _analyticsService.LogEvent(EventIsAddedToatchListEvent, AnalyticsConstants.EventTitle, eventTitle);
            else
                _analyticsService.LogEvent(EventIsRemovedFromWatchListEvent, AnalyticsConstants.EventTitle, eventTitle);
        }

        public void LogExportToExternalWalletAppEvent()
        {
            _analyticsService.LogEvent(ExportToExternalWalletAppEvent);
        }

        public void LogSuccessfulRechargeOfBonusCardEvent(int amountOfCredit)
        {
            // The amount is sent as its decimal text, e.g. 50 becomes "50".
            _analyticsService.LogEvent(RechargeOfBonusCardEvent, AnalyticsConstants.AmountOfCredit, $"{amountOfCredit}");
        }

        public void LogAccountWasCreatedEvent(Dictionary<string, bool> mandatoryFields)
        {
            // Each field name becomes a parameter key with its flag as "True" or "False", e.g.
            // {Email: true} gives {Email: "True"}, so the parameter set mirrors whatever keys the
            // caller passes.
            var accountCreatedEvent = mandatoryFields.ToDictionary(it => it.Key, it => $"{it.Value}");
            _analyticsService.LogEvent(AccountWasCreatedEvent, accountCreatedEvent);
        }

        public void LogSearchSessionEvent(SearchMovieParameters searchParams)
        {
            // Technology and version names are joined with semicolons, e.g. IMAX and 3D give
            // "IMAX;3D"; a missing search term or location is sent as an empty string.
            var technologies = searchParams?.Technologies.Select(it => it.Name).ToList();
            var versions = searchParams?.Versions.Select(it => it.Name).ToList();
            var searchSessionEvent = new Dictionary<string, string>
            {
                [AnalyticsConstants.SearchPhrase] = searchParams.SearchTerm ?? string.Empty, 
                [AnalyticsConstants.LocationFilter] = searchParams.Location?.Name ?? string.Empty,
                [AnalyticsConstants.TechnologiesFilter] = string.Join(";", technologies), 
                [AnalyticsConstants.VersionsFilter] = string.Join(";", versions)
            };
            _analyticsService.LogEvent(SearchSessionEvent, searchSessionEvent);
        }

        public void LogUserUpdatesFieldInPersonalDataEvent()
        {
            _analyticsService.LogEvent(UserUpdatesFieldInPersonalDataEvent);
        }

        public void LogUserIsLoggedInEvent(bool isFacebookLogin)
        {
            // The login kind is sent as "True" for a Facebook login and "False" otherwise.
            _analyticsService.LogEvent(UserIsLoggedInEvent, AnalyticsConstants.IsFacebookLogin, $"{isFacebookLogin}");
        }

        public void LogCertainCinemaDetailsOpenedEvent(string cinemaName)
        {
            // Unlike the favorite and watch-list methods this uses a positive check, but the
            // effect is the same: blank names log nothing.
            if (!string.IsNullOrEmpty(cinemaName))
                _analyticsService.LogEvent(CertainCinemaDetailsOpenedEvent, AnalyticsConstants.CinemaName, cinemaName);
        }

        public void LogFavoriteGenresAreUpdatedEvent()
        {
            _analyticsService.LogEvent(FavoriteGenresAreUpdatedEvent);
        }

        public void LogNotificationIsReadEvent()
        {
            _analyticsService.LogEvent(NotificationIsReadEvent);
        }

        public void LogNotificationsAreMarkedAsReadEvent(int notificationsCount)
        {
            // The count is sent as text under the NotificationsCount key.
            _analyticsService.LogEvent(NotificationsAreMarkedAsReadEvent, AnalyticsConstants.NotificationsCount, $"{notificationsCount}");
        }

        #endregion
        
        private void LogScreenInternal(string screenName, string parameter)
        {
            // Blank or whitespace-only names, including a null value from a ScreenNames entry, are
            // dropped here rather than logged as a bare prefix.
            if (string.IsNullOrWhiteSpace(screenName))
                return;
            
            // With no parameter the event is prefix_name, e.g. {prefix}_Details; with parameter 7
            // it becomes {prefix}_Details_7, so each parameter value yields a distinct event name.
            if (string.IsNullOrEmpty(parameter))
                screenName = $"{AnalyticsConstants.ScreenEventPrefix}_{screenName}";
            else
                screenName = $"{AnalyticsConstants.ScreenEventPrefix}_{screenName}_{parameter}";

            _analyticsService.LogEvent(screenName);
        }
        /// <summary>
        /// Set once in the constructor and used by every logging method; the class holds no other
        /// state.
        /// </summary>
        private readonly IFirebaseAnalyticsService _analyticsService;
    }
}
