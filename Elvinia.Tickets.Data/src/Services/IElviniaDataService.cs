/*
 * Declares a narrower data contract whose Get* members match IElviniaApiService fetches for
 * rewards, genres, locations, seat plans and area categories, plus a download of seat-plan images.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Data.Services
{
    public interface IElviniaDataService
    {
        Task<List<LoyaltyReward>> GetLoyaltyRewards();

        Task<List<Genre>> GetGenres();

        Task<List<LocationCinema>> GetLocations();

        Task<SeatPlan> GetSeatPlan(string cinemaId, string sessionId);

        Task<List<CinemaAreaCategory>> GetAreaCategories(string cinemaId, string sessionId);

        /// <summary>
        /// Returns image bytes in a dictionary keyed by string; forceUpdate defaults to false.
        /// </summary>
        Task<Dictionary<string, byte[]>> GetSeatPlanImages(List<string> imagesUrls, bool forceUpdate = false);
        
        string GetFileUrl(string path);

        Task<List<Document>> FetchLegalInfoDocuments();
    }
}
