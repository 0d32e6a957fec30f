/*
 * Keeps the cinema list in the persistent cache under one key, ordered favorites first and then by
 * name. It also batches changes to favorite status. Callers of SaveFavoriteCinemas merge their
 * edits into a shared map keyed by cinema id and share one task. A single save, guarded by an
 * async lock, sends that map to the server, refreshes or patches the cached list, and completes
 * every waiting task. Any write to the cache key raises CinemasChanged on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Models;
using Akavache;
using BaseTools.Core.Services.Data;
using Elvinia.Tickets.Data.Exceptions;
using BaseTools.Core.Utility;
using Elvinia.Tickets.Data.SharedPreferences;
using BaseTools.Core.Threading;

namespace Elvinia.Tickets.Data.Services
{
	public class CinemasService : ICinemasService
	{
		private readonly IElviniaApiService ApiService;
		private readonly IDataCacheService _cache;
		private readonly CachedApiService _cachedApi;

		private const string CinemaListCacheKey = "Cinemas";
		/// <summary>
		/// This task is shared by callers whose edits no running save has taken yet. When it is
		/// null, the next SaveFavoriteCinemas call starts a new save.
		/// </summary>
		private TaskCompletionSource<List<FavoriteCinema>> _nextSavingAction;
		/// <summary>
		/// Holds the latest requested state per cinema id; a later edit to the same id replaces the
		/// earlier one.
		/// </summary>
		private readonly Dictionary<string, FavoriteCinema> _pendedUpdates = new Dictionary<string, FavoriteCinema>();
		/// <summary>
		/// Lets only one SavePendedFavorites body run at a time, so saves queue behind each other.
		/// </summary>
		private readonly AsyncLock _saveRequestLocker = new AsyncLock();
		private readonly object _queueLock = new object();
		/// <summary>
		/// Holds tasks parked when a save would leave no favorite; the next notification completes
		/// them.
		/// </summary>
		private List<TaskCompletionSource<List<FavoriteCinema>>> _delayedActions = new List<TaskCompletionSource<List<FavoriteCinema>>>();

		public CinemasService(IElviniaApiService apiService, CacheServices cacheServices)
		{
			ApiService = apiService;
			_cache = cacheServices.PersistentCache;
			_cachedApi = new CachedApiService(_cache);
			_cachedApi.CacheUpdated += OnDataUpdated;
		}

		private void OnDataUpdated(object sender, CacheUpdatedEventArgs e)
		{
			if (e.ChangedKey == CinemaListCacheKey)
			{
				ThreadDispatcher.InvokeInMainThread(() => CinemasChanged?.Invoke(this, EventArgs.Empty));
			}
		}

		public event EventHandler CinemasChanged;

		private static bool IsLoggedIn => !string.IsNullOrEmpty(SecureSettings.AuthToken);

		public async Task OnAuthenticationStatusChanged()
		{
			if (!IsLoggedIn)
			{
				// cached cinema data should be reordered and changed so favorites will be empty
				var cinemas = await FetchCinemas(CacheFetchingMode.Cache);
				
				if (cinemas != null)
				{
					foreach (var c in cinemas)
						c.IsFavorite = false;
				}
				
				cinemas = ReorderCinemas(cinemas);

				await _cachedApi.UpdateCachedData(CinemaListCacheKey, cinemas);
			}
			else
			{
				// after successful login we should fetch cinemas from the server in order some cinemas to be favorite
				await _cache.ExpireKey(CinemaListCacheKey);
				_pendedUpdates.Clear();
				// Passing a null source adds no task, so only parked save tasks complete, with an
				// empty list.
				NotifyAboutSavingCompleted(null, new List<FavoriteCinema>());
			}
		}

		public async Task<List<FavoriteCinema>> FetchCinemas(CacheFetchingMode mode)
		{
			var settings = new CollectionRequestSettings()
			{
				CacheMode = mode,
				CacheDuration = TimeSpan.FromDays(1)
			};
			
			return await _cachedApi.ExecuteRequest(CinemaListCacheKey, settings, async () =>
			{
				IEnumerable<FavoriteCinema> response = null;

				if (IsLoggedIn)
				{
					response = await ApiService.FetchFavoriteCinemas();
				}
				else
				{
					response = await ApiService.FetchCinemas();
				}

				var sortedCinemas = new List<FavoriteCinema>();

				// Favorites come first, then the rest, each group sorted by name: {B fav, A, C
				// fav} becomes B, C, A.
				sortedCinemas.AddRange(response.Where(c => c.IsFavorite).OrderBy(c => c.Name));
				sortedCinemas.AddRange(response.Where(c => c.IsFavorite == false).OrderBy(c => c.Name));
				return sortedCinemas;
			});
		}

		private static List<FavoriteCinema> ReorderCinemas(IEnumerable<FavoriteCinema> cinemas)
		{
			if (cinemas == null)
				return null;
			
			var sortedCinemas = new List<FavoriteCinema>();
			
			sortedCinemas.AddRange(cinemas.Where(c => c.IsFavorite).OrderBy(c => c.Name));
			sortedCinemas.AddRange(cinemas.Where(c => c.IsFavorite == false).OrderBy(c => c.Name));

			return sortedCinemas;
		}

		public async Task ChangeFavoriteStatus(IEnumerable<FavoriteCinema> updatedCinemas)
		{
			if (!IsLoggedIn)
				return;
			
			var cinemas = await FetchCinemas(CacheFetchingMode.Cache);
			
			if (cinemas == null)
				return;

			bool changed = false;
			
			foreach (var cinema in updatedCinemas)
			{
				// Ids missing from the cached list are ignored, and the cache is rewritten only
				// when some status really differs.
				foreach (var c in cinemas.Where(c => c.Id == cinema.Id))
				{
					if (c.IsFavorite != cinema.IsFavorite)
					{
						changed = true;
						c.IsFavorite = cinema.IsFavorite;
					}
				}
			}

			if (changed)
			{
				cinemas = ReorderCinemas(cinemas);
				
				await _cachedApi.UpdateCachedData(CinemaListCacheKey, cinemas);
			}
		}

		public async Task SaveFavoriteCinema(string id, bool isFavorite)
		{
			var cinemas = await FetchCinemas(CacheFetchingMode.Cache);

			if (cinemas == null)
			{
				// When nothing is cached, this fetch loads from the server and also writes the
				// result to the cache.
				cinemas = await FetchCinemas(CacheFetchingMode.RealData);
			}
			
			var cinema = cinemas.FirstOrDefault(c => c.Id == id);

			if (cinema == null)
				throw new ApiException("Can't find cinema", ErrorKind.Unknown);

			// The clone keeps the cached object unchanged until the save completes.
			cinema = cinema.FullClone();
			cinema.IsFavorite = isFavorite;
			
			await SaveFavoriteCinemas(new[] { cinema });
		}

		public Task SaveFavoriteCinemas(IEnumerable<FavoriteCinema> cinemas)
		{
			// Cloning detaches the queued entries from the caller's objects, so later edits by the
			// caller don't alter what is sent.
			cinemas = cinemas.FullClone();
			
			TaskCompletionSource<List<FavoriteCinema>> currentAction = null;
			bool startNewSave = false;

			lock (_queueLock)
			{
				foreach (var cinema in cinemas)
				{
					_pendedUpdates[cinema.Id] = cinema;
				}
				
				// Joining an existing action lets this call's edits ride along with a save that
				// has not yet taken its batch; only the first caller starts a save.
				currentAction = _nextSavingAction;

				if (currentAction == null)
				{
					currentAction = new TaskCompletionSource<List<FavoriteCinema>>();
					_nextSavingAction = currentAction;
					startNewSave = true;
				}
			}

			if (startNewSave)
			{
				SavePendedFavorites();
			}
			
			return currentAction.Task;
		}

		private async void SavePendedFavorites()
		{
			using (await _saveRequestLocker.LockAsync())
			{
				TaskCompletionSource<List<FavoriteCinema>> currentAction;

				lock (_queueLock)
				{
					// Clearing the field under the queue lock closes this batch, so later callers
					// create a new action and start another save.
					currentAction = _nextSavingAction;
					_nextSavingAction = null;
				}
				
				// don't allow changing favorite cinemas for not logged in users
				if (!IsLoggedIn)
				{
					NotifyAboutSavingCompleted(currentAction, new List<FavoriteCinema>());
				}
				
				try
				{
					// The delay starts before any server work, so the no-favorite path waits at
					// least five seconds from here before checking for a newer save.
					Task minDurationTask = Task.Delay(5000);

					List<FavoriteCinema> values = _pendedUpdates.Select(c => c.Value).ToList();
					
					if (values.Count == 0)
					{
						NotifyAboutSavingCompleted(currentAction, new List<FavoriteCinema>());
						return;
					}
					
					// If every pending edit removes a favorite, the fresh list is checked for a
					// favorite outside the pending set. For example, favorites {A} with pending
					// {A:false} leaves none.
					if (values.Any(c => c.IsFavorite) == false)
					{
						var cinemas = await FetchCinemas(CacheFetchingMode.RealDataThenCache);
						
						if (cinemas != null && cinemas.Except(values, KeyEqualityComparer<FavoriteCinema>.Create(c => c.Id)).Any(c => c.IsFavorite) == false)
						{
							await minDurationTask;
							
							lock (_queueLock)
							{
								// With no newer save queued, the request fails; otherwise the task
								// is parked until that save notifies.
								if (_nextSavingAction == null)
								{
									NotifyAboutSavingCompleted(currentAction, null, new ApiException("Collection of cinemas should have at least one favorite item", ErrorKind.Unknown));
									return;
								}
								
								_delayedActions.Add(currentAction);
								return;
							}
						}
					}

					await ApiService.SaveFavoriteCinemas(values);
					
					// discarding changes, if favorite status hasn't been changed during saving
					foreach (var v in values)
					{
						// An entry is removed only if it still matches what was sent. An edit with
						// another status that arrived during the request stays pending.
						if (_pendedUpdates.TryGetValue(v.Id, out var pv))
						{
							if (v.IsFavorite == pv.IsFavorite)
								_pendedUpdates.Remove(v.Id);
						}
					}
					
					// try to fetch cinemas from the server, if it fails, should commit favorites changes directly
					try
					{
						// A successful server refresh rewrites the cache; if it fails, the sent
						// statuses are patched into the cached list instead.
						await FetchCinemas(CacheFetchingMode.RealData);
					}
					catch
					{
						await ChangeFavoriteStatus(values);
					}
					
					NotifyAboutSavingCompleted(currentAction, values);
				}
				catch (Exception ex)
				{
					NotifyAboutSavingCompleted(currentAction, null, ex);
				}
			}
		}

		private void NotifyAboutSavingCompleted(TaskCompletionSource<List<FavoriteCinema>> taskSource, List<FavoriteCinema> result = null, Exception exception = null)
		{
			// Completing with neither a result nor an exception is treated as an error for every
			// waiter.
			if (result == null && exception == null)
			{
				exception = new InvalidOperationException("Saving favorites completed incorrectly.");
			}
			
			lock (_queueLock)
			{
				// Pending edits are dropped only when no newer save is queued; otherwise they
				// belong to that save.
				if (_nextSavingAction == null)
				{
					_pendedUpdates.Clear();
				}
			}

			// Swapping the list hands every parked task to this notification, and all of them get
			// the same result or exception.
			List<TaskCompletionSource<List<FavoriteCinema>>> sources = _delayedActions;
			_delayedActions = new List<TaskCompletionSource<List<FavoriteCinema>>>();

			if (taskSource != null)
				sources.Add(taskSource);

			foreach (var delayedAction in sources)
			{
				if (exception != null)
				{
					delayedAction.TrySetException(exception);
				}
				else delayedAction.TrySetResult(result);
			}
		}

		public async Task<List<FavoriteCinema>> FetchFavoriteCinemas()
		{
			return await ApiService.FetchFavoriteCinemas();
		}

		public async Task<Locality> FetchLocality()
		{
			return await ApiService.FetchLocality();
		}
		
		public async Task<City> FetchCity(string localityCode)
		{
			return await ApiService.FetchCity(localityCode);
		}
	}
}
