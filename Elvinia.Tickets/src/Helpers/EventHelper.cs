/*
 * Extension that builds a short-date label for an event: null if either date is missing, a single
 * date when both are on the same day, otherwise "start - end".
 */
using Elvinia.Tickets.Data.Models;
using System;
using System.Runtime.CompilerServices;

namespace Elvinia.Tickets.Helpers
{
    public static class EventHelper
    {
        public static string GetEventFormattedDates(this Event self)
        {
            string startDate = self?.StartDate?.DateTime.ToShortDateString();
            string endDate = self?.EndDate?.DateTime.ToShortDateString();
            return startDate == null || endDate == null ?
                null :
                startDate == endDate ?
                startDate :
                $"{startDate} - {endDate}"; 
        }
    }
}
