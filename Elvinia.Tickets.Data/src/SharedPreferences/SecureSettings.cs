/*
 * Exposes the auth token, refresh token, current order id and last user's email as static string
 * properties. They are stored in the platform secure storage through the caching wrapper. Values
 * that were never set read as empty strings. Clear removes the tokens and the order id but keeps
 * the email.
 */
using Plugin.SecureStorage;

namespace Elvinia.Tickets.Data.SharedPreferences
{
	public static class SecureSettings
	{
		/// <summary>
		/// nameof makes each stored key equal its constant's name. Renaming a constant therefore
		/// changes the key and leaves earlier saved values unreachable.
		/// </summary>
		const string AuthTokenKey = nameof(AuthTokenKey);
        const string RefreshAuthTokenKey = nameof(RefreshAuthTokenKey);
        const string CurrentOrderIdKey = nameof(CurrentOrderIdKey);
		const string LastLoggedOnUserKey = "LastLoggedOnUser";

        /// <summary>
        /// Building a new wrapper on every access keeps cached values, because the cache is static
        /// in the wrapper class.
        /// </summary>
        static InMemoryCachedSecureStorage AppSettings
            => new InMemoryCachedSecureStorage(CrossSecureStorage.Current);

        public static string AuthToken
        {
            get => AppSettings.GetValue(AuthTokenKey, string.Empty);
            set => AppSettings.SetValue(AuthTokenKey, value);
        }

        public static string RefreshAuthToken
        {
            get => AppSettings.GetValue(RefreshAuthTokenKey, string.Empty);
            set => AppSettings.SetValue(RefreshAuthTokenKey, value);
        }

        public static string CurrentOrderId
        {
            get => AppSettings.GetValue(CurrentOrderIdKey, string.Empty);
            set => AppSettings.SetValue(CurrentOrderIdKey, value);
        }

		public static string EmailOfLastLoggedOnUser
        {
			get => AppSettings.GetValue(LastLoggedOnUserKey, string.Empty);
			set => AppSettings.SetValue(LastLoggedOnUserKey, value);
		}
        
		/// <summary>
		/// Deletions run in order, and any exception is swallowed. If one deletion throws, the keys
		/// after it are left in place.
		/// </summary>
		public static void Clear()
		{
			try
			{
				AppSettings.DeleteKey(AuthTokenKey);
                AppSettings.DeleteKey(RefreshAuthTokenKey);
                AppSettings.DeleteKey(CurrentOrderIdKey);
			}
			catch
			{
			}
        }
	}
}
