// Stand-in for the unserved package CalendarPlugin: the device calendar, kept in memory for the run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CalendarPlugin
{
    public class Appointment
    {
        public string Title { get; set; }
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    public class CalendarManager
    {
        private readonly List<Appointment> _appointments = new List<Appointment>();

        public static CalendarManager Current { get; } = new CalendarManager();

        public IReadOnlyList<Appointment> Appointments
        {
            get
            {
                lock (_appointments)
                    return _appointments.ToList();
            }
        }

        public Task<bool> AddAppointment(string title, string location, DateTime start, DateTime end)
        {
            lock (_appointments)
                _appointments.Add(new Appointment { Title = title, Location = location, Start = start, End = end });
            return Task.FromResult(true);
        }

        public Task<bool> AppointmentExists(string title, DateTime start, DateTime end)
        {
            lock (_appointments)
                return Task.FromResult(_appointments.Any(a => a.Title == title && a.Start == start && a.End == end));
        }
    }
}
