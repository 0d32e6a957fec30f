/*
 * Static string data for analytics. It holds the event parameter keys, the two payment-service
 * values, the screen-event prefix, and a table from view-model class names to screen names. No
 * logic runs here. The only work is building the ScreenNames dictionary once, when the class's
 * static fields are first used. The view-model namespaces are imported only so the nameof entries
 * in that table compile against real classes. Moving one of those classes out of the imported
 * namespaces therefore breaks the build here instead of silently changing a key.
 */
using System.Collections.Generic;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.ViewModels.Bookings;
using Elvinia.Tickets.ViewModels.CinemaDetails;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.ViewModels.Info;
using Elvinia.Tickets.ViewModels.Login;
using Elvinia.Tickets.ViewModels.Search;

namespace Elvinia.Tickets.Services
{
    /// <summary>
    /// Parameter keys and screen names sent to the analytics backend. Changing a value changes the
    /// name the backend records, so events logged before and after the change are recorded under
    /// different names.
    /// </summary>
    internal static class AnalyticsConstants
    {
        /// <summary>
        /// Keys for event parameters. The values logged against them are always strings.
        /// </summary>
        public const string PaymentService = "Payment_service";
        /// <summary>
        /// Each string is the exact text the backend records, capitalization included. The mixed
        /// casing, as in Tickets_count against Is_Facebook_login, is therefore part of the name.
        /// Making it consistent would start a new series in the backend.
        /// </summary>
        public const string TicketsCount = "Tickets_count";
        public const string AmountOfCredit = "Amount_of_credit";
        public const string CinemaName = "Cinema_name";
        public const string MovieTitle = "Movie_title";
        public const string EventTitle = "Event_title";
        public const string SearchPhrase = "Search_phrase";
        /// <summary>
        /// These three filter keys drop the Filter suffix of their constant names, so the backend
        /// sees Location, Technologies and Versions. Searching the backend for a "Filter" name
        /// finds none of them.
        /// </summary>
        public const string LocationFilter = "Location";
        public const string TechnologiesFilter = "Technologies";
        public const string VersionsFilter = "Versions";
        public const string IsFacebookLogin = "Is_Facebook_login";
        public const string NotificationsCount = "Notifications_count";
        /// <summary>
        /// State and Hall are single bare words with no underscore. They fit the underscore pattern
        /// of the other keys only because they have one part.
        /// </summary>
        public const string State = "State";
        public const string Hall = "Hall";
        /// <summary>
        /// The five keys from here to Address_is_filled share one pattern: a capitalized field word
        /// followed by _is_filled in lower case. A new key added to this group needs the same shape
        /// to sit beside them in reports.
        /// </summary>
        public const string MobileNumberIsFilled = "Mobile_number_is_filled";
        public const string CountryIsFilled = "Country_is_filled";
        public const string ZipCodeIsFilled = "Zip_code_is_filled";
        public const string CityIsFilled = "City_is_filled";
        public const string AddressIsFilled = "Address_is_filled";
        /// <summary>
        /// These two are values for PaymentService, not keys.
        /// </summary>
        public const string CreditCard = "Credit_card";
        /// <summary>
        /// Both payment values use the same style as the keys, with a capitalized first word and
        /// underscores. In the backend they therefore look like keys. Only their use under
        /// PaymentService marks them as values, so they should not be passed as parameter keys.
        /// </summary>
        public const string BonusCard = "Bonus_card";

        /// <summary>
        /// Joined with an underscore in front of every screen event name, e.g. "SCR_Movie_Details".
        /// </summary>
        public const string ScreenEventPrefix = "SCR";
        /// <summary>
        /// Keyed by view-model class name through nameof, so renaming a class keeps its key in
        /// step. Picker screens use literal keys, which callers must pass exactly. Screens without
        /// an entry are not logged by LogScreen. A duplicate key throws while the static
        /// initializer runs, which makes the type unusable.
        /// </summary>
        public static readonly Dictionary<string, string> ScreenNames = new Dictionary<string, string>
        {
            {nameof(MoviesViewModel), "Browse_By_Movies"},
            {nameof(CinemasViewModel), "Browse_By_Cinemas"},
            {nameof(SearchViewModel), "Search"},
            {nameof(EventsViewModel), "Browse_By_Events"},
            {nameof(MyAccountViewModel), "My_Account"},
            {nameof(LoginViewModel), "Login"},
            {"LocationPicker", "Location_Picker"},
            {"DatePicker", "Date_Picker"},
            {"MonthPicker", "Month_Picker"},
            {nameof(MultiselectFilterPageViewModel), "Search_Filter_Picker"},
            {nameof(MovieDetailsViewModel), "Movie_Details"},
            {nameof(MovieTrailerItemViewModel), "Trailer_Video_Player"},
            {nameof(ImageViewerViewModel), "Fullscreen_Pictures_Gallery"},
            {nameof(CinemaDetailsViewModel), "Cinema_Details"},
            {nameof(SearchFiltersPageViewModel), "Search_Filters"},
            {nameof(EventDetailsViewModel), "Event_Details"},
            {nameof(ForgotPasswordViewModel), "Forgot_Password"},
            {nameof(CreateAccountMandatoryViewModel), "Create_Account_Mandatory_Info"},
            {nameof(CreateAccountOptionalViewModel), "Create_Account_Optional_Info"},
            {nameof(CreateAccountInfoServicesViewModel), "Create_Account_Info_Services"},
            {nameof(CreateAccountConfirmationViewModel), "Create_Account_Confirmation"},
            {nameof(AccountCreatedViewModel), "Create_Account_Finished"},
            {nameof(PersonalDataViewModel), "My_Account_Personal_Data"},
            {nameof(PersonalDataEditViewModel), "My_Account_Edit_Personal_Data"},
            {nameof(ChangePasswordViewModel), "My_Account_Change_Password"},
            {nameof(MyTicketsViewModel), "My_Account_My_Tickets"},
            {nameof(TicketDetailsViewModel), "My_Account_Ticket_Details"},
            {nameof(TicketBarcodeViewModel), "My_Account_Ticket_Barcode"},
            {nameof(BonusCardViewModel), "My_Account_Loyalty_And_Bonus_Card"},
            {nameof(BonusCardRechargeViewModel), "My_Account_Recharge_Bonus_Card"},
            {nameof(HistoryViewModel), "My_Account_History"},
            {nameof(HistoryDetailsViewModel), "My_Account_History_Details"},
            {nameof(WatchlistViewModel), "My_Account_Watchlist"},
            {nameof(NotificationsViewModel), "My_Account_Notifications"},
            {nameof(SettingsViewModel), "My_Account_Settings"},
            {nameof(FavoriteGenresViewModel), "My_Account_Favorite_Genres"},
            {nameof(FavoriteCinemasViewModel), "My_Account_Favorite_Cinemas"},
            {nameof(LocalitySelectionViewModel), "My_Account_Locality_Selection"},
            {nameof(CitySelectionViewModel), "My_Account_City_Selection"},
            {nameof(InfoServicesViewModel), "My_Account_Info_Services"},
            {nameof(InfoViewModel), "My_Account_Information"},
            {nameof(InfoBonusCardViewModel), "My_Account_Bonus_Card_Info"},
            {nameof(InfoHelpViewModel), "My_Account_Contact_Help"},
            {nameof(InfoB2BContactViewModel), "My_Account_B2B_Contact"},
            {nameof(InfoFeedbackViewModel), "My_Account_Feedback"},
            {nameof(InfoLegalInfoViewModel), "My_Account_Legal_Info"},
            {nameof(InfoImpressumViewModel), "My_Account_Impressum"},
            {nameof(InfoDeveloperViewModel), "My_Account_Developer"},
            {nameof(DeleteAccountViewModel), "My_Account_Delete"},
            {nameof(PurchaseTicketsViewModel), "Purchase_Number_Of_Tickets"},
            {nameof(SeatPlanViewModel), "Purchase_Seat_Plan"},
            {nameof(SeatsDetailsViewModel), "Purchase_Seats_Details_Info"},
            {nameof(CheckoutViewModel), "Purchase_Check_Out"},
            {nameof(ConfirmEmailViewModel), "Purchase_Check_Out_Confirm_Email"},
            {nameof(PaymentViewModel), "Purchase_Payment_Web_View"},
            {nameof(OrderSuccessViewModel), "Purchase_Payment_Success"},
            {nameof(OrderFailedViewModel), "Purchase_Payment_Failed"},
        };
    }
}
