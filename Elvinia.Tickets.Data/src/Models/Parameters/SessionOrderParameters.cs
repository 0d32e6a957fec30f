/*
 * Order input for a session: its details, adult and child seat counts, and whether the bonus card
 * is used.
 */
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Data.Models.Parameters
{
    public class SessionOrderParameters
    {
        public SessionDetails SessionDetails { get; set; }

        public int AdultSeatsCount { get; set; }

        public int ChildSeatsCount { get; set; }

        public bool IsBonusCardUsed { get; set; }
    }
}
