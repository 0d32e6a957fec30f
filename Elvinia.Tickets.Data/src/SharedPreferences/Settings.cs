/*
 * Holds ordinary app preferences as static properties over the cross-platform settings plugin.
 * These cover the first-run and app-review flags, push-notification tokens and registration id, an
 * Apple id, the chosen cinema location and the culture name. Each getter supplies its own default
 * when the key is absent. Each setter writes straight through with no caching. The selected
 * location is a model object, so it is kept as JSON text and converted through JsonHelper on every
 * get and set.
 */
using System;
using Plugin.Settings;
using Elvinia.Tickets.Data.Helpers;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Data.SharedPreferences
{
    public static class Settings
    {
        /// <summary>
        /// Keys built with nameof equal their constant names, so renaming such a constant changes
        /// the stored key. The literal keys stay fixed. Note that "PushNotificationRemoteToken"
        /// differs from its constant's name.
        /// </summary>
        const string IsFirstRunKey = nameof(IsFirstRunKey);
        const string AppReviewFirstRunDateKey = nameof(AppReviewFirstRunDateKey);
        const string IsAppReviewEnabledKey = nameof(IsAppReviewEnabledKey);
        const string PushNotificationTokenKey = "PushNotificationTokenKey";
        const string PushNotificationRemoteTokenKey = "PushNotificationRemoteToken";
        const string PushNotificationRegistrationIdKey = nameof(PushNotificationRegistrationIdKey);
        const string IsPushNotificationsEnabledKey = "IsPushNotificationsEnabledKey";
        const string AppleIdKey = "AppleId";
        const string SelectedLocationKey = "SelectedLocationKey";
		const string SelectedCultureNameKey = "SelectedCultureNameKey";

        static Plugin.Settings.Abstractions.ISettings AppSettings
            => CrossSettings.Current;

        public static bool IsFirstRun
        {
            // Defaults to true, so a fresh install reads as a first run until something stores
            // false.
            get => AppSettings.GetValueOrDefault(IsFirstRunKey, true);
            set => AppSettings.AddOrUpdateValue(IsFirstRunKey, value);
        }

        public static DateTime AppReviewFirstRunDate
        {
            // Absent values read as default(DateTime), that is DateTime.MinValue, meaning no date
            // has been recorded yet.
            get => AppSettings.GetValueOrDefault(AppReviewFirstRunDateKey, default(DateTime));
            set => AppSettings.AddOrUpdateValue(AppReviewFirstRunDateKey, value);
        }

        public static bool IsAppReviewEnabled
        {
            get => AppSettings.GetValueOrDefault(IsAppReviewEnabledKey, true);
            set => AppSettings.AddOrUpdateValue(IsAppReviewEnabledKey, value);
        }

        public static string PushNotificationToken
        {
            get => AppSettings.GetValueOrDefault(PushNotificationTokenKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(PushNotificationTokenKey, value);
        }

        public static string PushNotificationRemoteToken
        {
            get => AppSettings.GetValueOrDefault(PushNotificationRemoteTokenKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(PushNotificationRemoteTokenKey, value);
        }

        public static string PushNotificationRegistrationId
        {
            get => AppSettings.GetValueOrDefault(PushNotificationRegistrationIdKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(PushNotificationRegistrationIdKey, value);
        }

        public static bool IsPushNotificationsEnabled
        {
            // Push notifications count as enabled until the user explicitly stores false.
            get => AppSettings.GetValueOrDefault(IsPushNotificationsEnabledKey, true);
            set => AppSettings.AddOrUpdateValue(IsPushNotificationsEnabledKey, value);
        }

        public static string AppleId
        {
            get => AppSettings.GetValueOrDefault(AppleIdKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(AppleIdKey, value);
        }

		public static LocationCinema SelectedLocation
        {
			// An absent key is read as an empty string and passed to JsonHelper with null as the
			// fallback result. A new object is deserialized on every read, so changes to a
			// returned instance are not saved unless it is assigned back.
			get => JsonHelper.DeserializeOrDefault<LocationCinema>(AppSettings.GetValueOrDefault(SelectedLocationKey, string.Empty), null);            
			set
			{
				// If serialization falls back to string.Empty, the stored text matches what the
				// getter sees for an absent key.
				var settingsValue = JsonHelper.SerializeSafe(value, string.Empty);
                AppSettings.AddOrUpdateValue(SelectedLocationKey, settingsValue);
			}
		}
        
        public static string SelectedCultureName
        {						
			// Returns an empty string when no culture name has been saved.
			get => AppSettings.GetValueOrDefault(SelectedCultureNameKey, string.Empty);
			set =>AppSettings.AddOrUpdateValue(SelectedCultureNameKey, value);
        }
    }
}
