using System.Threading.Tasks;
using Elvinia.Tickets.Data.Helpers;
using Elvinia.Tickets.Data.Models.Parameters;
using Plugin.Settings;

namespace Elvinia.Tickets.Data.Services
{
    /// <summary>
    /// Keeps the last search filters as JSON in the app settings.
    /// </summary>
    public class UserSettingsService : IUserSettingsService
    {
        private const string SearchPreferencesKey = "SearchPreferencesKey";

        /// <summary>
        /// Null when nothing was saved or the saved value can't be read.
        /// </summary>
        public Task<SearchMovieParameters> LoadSearchPreferences()
        {
            var json = CrossSettings.Current.GetValueOrDefault(SearchPreferencesKey, string.Empty);
            return Task.FromResult(JsonHelper.DeserializeOrDefault<SearchMovieParameters>(json, null));
        }

        public Task SaveSearchPreferences(SearchMovieParameters parameters)
        {
            CrossSettings.Current.AddOrUpdateValue(SearchPreferencesKey, JsonHelper.SerializeSafe(parameters, string.Empty));
            return Task.CompletedTask;
        }
    }
}
