using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Akavache;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Data.Services
{
    /// <summary>
    /// Class is implemented as layer between Bookings API and App.
    /// It should save fetched data into local cache. 
    /// This class also holds domain logic and business rules that shouldn't be known at the API level.
    /// </summary>
    public class ElviniaDataService : IElviniaDataService
    {
        /// <summary>
        /// Calls go through this API service and nothing is cached here except seat-plan images,
        /// which go to the Akavache local machine cache.
        /// </summary>
        private readonly IElviniaApiService _apiService;

        public ElviniaDataService(IElviniaApiService apiService)
        {
            // The application name must be set before any BlobCache store is used, since Akavache
            // derives its storage location from it.
            _apiService = apiService;

            //Set application name for Akavache cache
            BlobCache.ApplicationName = ElviniaTicketsDataCache;
        }

        public async Task<List<LoyaltyReward>> GetLoyaltyRewards()
        {
            var rewards = await _apiService.FetchLoyaltyRewards();
            // Items are changed in place, so the list returned is the same one the API service
            // produced.
            foreach (var item in rewards)
            {
                //If the image of the reward is not empty it needs to be combined with the Base nadress of Api url
                if (!string.IsNullOrEmpty(item.Image))
                {
                    // Uri(base, relative) resolves like a browser link: a path starting with "/"
                    // replaces the base path, and an absolute image URL is kept unchanged.
                    string fullUrl = new Uri(_apiService.BaseAddress, item.Image).ToString();
                    item.Image = fullUrl;
                }
            }
            return rewards;
        }

        public async Task<List<Genre>> GetGenres()
        {
            return await _apiService.FetchGenres();
        }

        public async Task<List<LocationCinema>> GetLocations()
        {
            return await _apiService.FetchLocations();
        }

        public async Task<SeatPlan> GetSeatPlan(string cinemaId, string sessionId)
        {
            return await _apiService.FetchSeatPlan(cinemaId, sessionId);
        }

        public async Task<List<CinemaAreaCategory>> GetAreaCategories(string cinemaId, string sessionId)
        {
            return await _apiService.FetchAreaCategories(cinemaId, sessionId);
        }

        /// <summary>
        /// Cached images older than a day are downloaded again unless forceUpdate already forces
        /// it.
        /// </summary>
        static readonly TimeSpan _seatPlanImagesExpirationTime = TimeSpan.FromDays(1);
        public async Task<Dictionary<string, byte[]>> GetSeatPlanImages(List<string> imagesUrls, bool forceUpdate = false)
        {
            var images = new Dictionary<string, byte[]>();
            // The query is lazy; ToArray below starts all downloads at once, and each takes only
            // the first emitted value.
            var tasks = imagesUrls.Select(it => new Uri(_apiService.BaseAddress, it).ToString())
                .Select(url => BlobCache.LocalMachine.DownloadUrl(url, _seatPlanImagesExpirationTime, null, forceUpdate).FirstAsync().ToTask());

            // Task.WhenAll keeps input order, so results[i] belongs to imagesUrls[i]; one failed
            // download fails the whole call.
            var results = await Task.WhenAll(tasks.ToArray());
            for (var i = 0; i < results.Length; ++i)
            {
                // Keys are the relative paths as passed in, not the full URLs; a duplicate path
                // makes Add throw.
                images.Add(imagesUrls[i], results[i]);
            }

            return images;
        }

        public string GetFileUrl(string path)
        {
            return _apiService.GetFileUrl(path);
        }

        private const string ElviniaTicketsDataCache = nameof(ElviniaTicketsDataCache);

        public async Task<List<Document>> FetchLegalInfoDocuments()
        {
            return await _apiService.FetchLegalInfoDocuments();
        }
    }
}
