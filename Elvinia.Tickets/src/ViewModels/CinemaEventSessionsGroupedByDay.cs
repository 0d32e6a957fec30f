/*
 * Builds a per-cinema view of event sessions grouped by day. The constructor takes the model's
 * sessions, sorts their dates and wraps each one in a day item that carries the cinema id and a
 * shared switch-to-day command. It then asks the base class for the first chunk of days. The
 * favorite state comes from a shared tracker, seeded with the model's own flag.
 */
using Elvinia.Tickets.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Elvinia.Tickets.ViewModels
{
    public class CinemaEventSessionsGroupedByDay : SessionsGroupedByDayBase
    {
        private const int InitialChunkSize = 3;

        public EventSessions Model { get; }

        public string Name => Model.CinemaName;

        public bool IsPresellingSoon => Model.IsPresellingSoon.GetValueOrDefault();

        public CinemaEventSessionsGroupedByDay(EventSessions eventSessions, CinemaFavoriteStatusTracker favoritesTracker, ICommand switchToDayCommand)
        {
            Model = eventSessions;
            var id = Model.CinemaId;
            // A null IsFavoriteCinema counts as not favorite, and the tracker gives back the
            // status used for this cinema id.
            FavoriteStatus = favoritesTracker.GetFavoriteStatus(id, Model.IsFavoriteCinema ?? false);
            var days = Model.Sessions;
            // Dates are sorted on their full value, and then only d.Date is kept, so the time of
            // day is dropped from each day item.
            _allDays = days
                .Select(it => it.Date)
                .OrderBy(it => it)
                .Select(d => new CinemaSessionsDay { CinemaId = id, Date = d.Date, SwitchToDayCommand = switchToDayCommand })
                .ToList();
            // Called last so that _allDays is already built; InitialChunkSize asks for 3 days at
            // first.
            DisplayDatesChunk(InitialChunkSize);
        }
    }

    public class CinemaSessionsDay
    {
        public DateTime Date { get; set; }
        public string CinemaId { get; set; }
        public ICommand SwitchToDayCommand { get; set; }
    }
}
