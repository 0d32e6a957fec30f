/*
 * Keeps a cinema's distinct show days and reveals them in chunks: the first few on creation, then
 * up to seven more for each ShowMoreDaysCommand. The base class owns the visible Days collection,
 * the full _allDays list and the HasMoreDays flag. A subclass must fill _allDays before its first
 * DisplayDatesChunk call.
 */
using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.ViewModels.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels
{
    public class SessionsGroupedByDayBase : ObservableObject
    {
        protected const int LoadMoreChunkSize = 7;

        public ObservableCollection<CinemaSessionsDay> Days { get; } = new ObservableCollection<CinemaSessionsDay>();

        private bool _hasMoreDays;

        protected List<CinemaSessionsDay> _allDays;

        public SessionsGroupedByDayBase()
        {
            ShowMoreDaysCommand = new ActionCommand(ShowMoreDays);
        }

        public CinemaFavoriteStatus FavoriteStatus { get; protected set; }
        public bool HasMoreDays
        {
            get => _hasMoreDays;
            private set => SetProperty(ref _hasMoreDays, value);
        }

        public ActionCommand FavoriteCommand { get; protected set; }

        public ICommand ShowMoreDaysCommand { get; }

        protected void DisplayDatesChunk(int chunkSize)
        {
            // Takes one item beyond the chunk only to learn whether more remain. For example, with
            // five days and a chunk of 2, three are taken, HasMoreDays becomes true, the extra one
            // is dropped and two are shown. The next call with 7 skips those two, takes three,
            // finds no more and shows them all.
            var chunk = _allDays.Skip(Days.Count).Take(chunkSize + 1).ToList();
            HasMoreDays = chunk.Count > chunkSize;

            if (HasMoreDays)
                chunk.RemoveAt(chunk.Count - 1);

            foreach (var item in chunk)
                Days.Add(item);
        }

        private void ShowMoreDays()
        {
            DisplayDatesChunk(LoadMoreChunkSize);
        }
    }

    public class CinemaSessionsGroupedByDay : SessionsGroupedByDayBase
    {
        private const int InitialChunkSize = 2;
        public Session Model { get; }

        public string Name => Model.CinemaName;
        public CinemaSessionsGroupedByDay(IEnumerable<Session> sessions, CinemaFavoriteStatusTracker favoritesTracker, ICommand switchToDayCommand)
        {
            // First throws on an empty sequence, so each group needs at least one session. That
            // first session supplies the cinema id, the name and the favorite flag, and a missing
            // flag reads as not favorite.
            Model = sessions.First();
            var cinemaId = Model.CinemaId;
            FavoriteStatus = favoritesTracker.GetFavoriteStatus(cinemaId, Model.IsFavoriteCinema.GetValueOrDefault());
            // One entry per distinct calendar day of ShowTime, in ascending order, each carrying
            // the cinema id and the command for drilling into that day.
            _allDays = sessions.GroupBy(s => s.ShowTime.Date)
                    .Select(s => s.Key)
                    .OrderBy(d => d.Date)
                    .Select((d) => new CinemaSessionsDay
                    {
                        CinemaId = cinemaId,
                        Date = d,
                        SwitchToDayCommand = switchToDayCommand
                    })
                    .ToList();

            DisplayDatesChunk(InitialChunkSize);
        }
    }
}
