/*
 * Turns a booking into display fields for ticket pages: technologies, row, seat range with its
 * caption, and hall name. Setting Booking through Init recomputes every derived field, but only
 * when SetProperty sees a different booking. CreateSharingDescription then composes a multi-line
 * shareable text from those fields plus a movie deep link and an app store link, so it must be
 * called after Init.
 */
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services.DeepLinks;

namespace Elvinia.Tickets.ViewModels.Bookings
{
    public class TicketDescriptionViewModel : ObservableObject
    {
        private Booking _booking;
        private string _technologies;
        private string _seatsRange;
        private string _seatRow;
        private HallFormattedName _hallName;
        private string _seatsRangeCaption;

        public Booking? Booking
        {
            get => _booking;
            private set
            {
                // PopulateBooking runs only when SetProperty reports a change, so assigning the
                // same booking again leaves the derived fields as they are.
                if (SetProperty(ref _booking, value))
                {
                    PopulateBooking();
                }
            }
        }

        public string? Technologies
        {
            get => _technologies;
            private set => SetProperty(ref _technologies, value);
        }

        public string? SeatRow
        {
            get => _seatRow;
            private set => SetProperty(ref _seatRow, value);
        }

        public string? SeatsRange
        {
            get => _seatsRange;
            private set => SetProperty(ref _seatsRange, value);
        }

        public HallFormattedName? HallName
        {
            get => _hallName;
            set => SetProperty(ref _hallName, value);
        }


        public string? SeatsRangeCaption
        {
            get => _seatsRangeCaption;
            private set => SetProperty(ref _seatsRangeCaption, value);
        }


        public void Init(Booking booking)
        {
            this.Booking = booking;
        }

        private void PopulateBooking()
        {
            // Technologies is a nested sequence, flattened and joined by ToCommaString. A null
            // technologies value leaves this property null.
            this.Technologies = this.Booking!.Session.Technologies?.SelectMany(i => i)?.ToCommaString();

            var info = this.Booking.TicketsInfo;

            // Missing tickets info leaves both the seat range and the row null.
            this.SeatsRange = info?.Columns;
            this.SeatRow = info?.Row;

            var pluralizator = new Pluralizator(StringResources.TicketDetails_SeatPlaceSingular, StringResources.TicketDetails_SeatPlacePlural);
            // The caption is chosen by the pluralizer from the singular and plural seat wordings
            // according to the ticket count.
            this.SeatsRangeCaption = pluralizator.CreateStringFromValue(Booking.Tickets.Count);

            this.HallName = new HallFormattedName(this.Booking.ScreenName);
        }

        public async Task<string> CreateSharingDescription()
        {
            var sharingDescription = new StringBuilder();

            // Paid bookings open with the ticket sharing wording, and reservations with the
            // general sharing wording.
            if (this.Booking.IsPaid)
            {
                sharingDescription.AppendLine(StringResources.TicketSharingTemplate_TicketSharingDescription);
            }
            else
            {
                sharingDescription.AppendLine(StringResources.TicketSharingTemplate_SharingDescription);
            }

            sharingDescription.AppendLine();
            sharingDescription.AppendLine(StringResources.TicketSharingTemplate_MovieName + " " + Booking.MovieName);
            sharingDescription.AppendLine(StringResources.TicketSharingTemplate_CinemaName + ": " + Booking.CinemaName);

            // The hall line is skipped when the formatted hall name is null or empty.
            if (!string.IsNullOrEmpty(HallName.HallName))
            {
                sharingDescription.AppendLine(HallName.HallDescription + " " + HallName.HallName);
            }

            sharingDescription.AppendLine(StringResources.SeatsRange_Row + ": " + SeatRow);
            sharingDescription.AppendLine(SeatsRangeCaption + ": " + SeatsRange);
            // Time and date come from the session start in its own offset, formatted as 24-hour
            // time and as day.month.year.
            sharingDescription.AppendLine(StringResources.TicketSharingTemplate_Time + ": " + this.Booking.SessionStartDate.ToString("HH:mm"));
            sharingDescription.AppendLine(StringResources.TicketSharingTemplate_Date + ": " + this.Booking.SessionStartDate.ToString("dd.MM.yyyy"));
            sharingDescription.AppendLine();
            sharingDescription.AppendLine(StringResources.TicketSharingTemplate_OpenMovieLink);
            // Deep link to the movie details for this session's movie, date, cinema and session
            // ids.
            var link = new MovieDetailsLink().CreateLink(this.Booking.MovieId, this.Booking.SessionStartDate.Date,
                this.Booking.CinemaId, this.Booking.SessionId);
            sharingDescription.AppendLine(link);

            sharingDescription.AppendLine();
            sharingDescription.AppendLine(StringResources.SharingTemplate_LinkToAppCaption);
            sharingDescription.AppendLine(SharingHelper.LinkToAppStore);

            return sharingDescription.ToString();
        }

    }
}
