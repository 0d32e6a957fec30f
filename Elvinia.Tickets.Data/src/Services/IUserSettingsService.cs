/*
 * Declares an asynchronous load and save pair for the user's SearchMovieParameters search
 * preferences.
 */
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Models.Parameters;

namespace Elvinia.Tickets.Data.Services
{
    public interface IUserSettingsService
    {
        Task<SearchMovieParameters> LoadSearchPreferences();

        Task SaveSearchPreferences(SearchMovieParameters parameters);
    }
}
