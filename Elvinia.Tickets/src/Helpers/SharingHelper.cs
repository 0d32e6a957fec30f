/*
 * Builds plain-text share messages, either for one event with its dates or for a list of sessions
 * of a movie or event at one cinema. Each builder writes its heading lines first. AppendLinks then
 * adds a blank line, a caption, the deep link into the app, another blank line, a second caption
 * and the Google Play link built from Config.GooglePlayId.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elvinia.Tickets.Data;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services.DeepLinks;
using Elvinia.Tickets.ViewModels;

namespace Elvinia.Tickets.Helpers
{
	/// <summary>
	/// Texts to share: what, where and when, a link that opens it in the app, and the store link.
	/// </summary>
	public static class SharingHelper
	{
		public static string LinkToAppStore => $"https://play.google.com/store/apps/details?id={Config.GooglePlayId}";

		public static string BuildEventMessage(string title, string formattedDates, string eventId)
		{
			var message = new StringBuilder();
			message.AppendLine(title);
			message.AppendLine(formattedDates);
			AppendLinks(message, new EventDetailsLink().CreateLink(eventId));
			return message.ToString();
		}

		public static string BuildSessionMessage(string movieTitle, string cinemaName, string movieId, string cinemaId, List<SessionItemViewModel> sessions)
		{
			// The movie link gets the calendar day of the first session only, or null when the
			// list is empty, and that value is passed on as is.
			var date = sessions.FirstOrDefault()?.Date;
			return BuildSessionsMessage(movieTitle, cinemaName, sessions,
				new MovieDetailsLink().CreateLink(movieId, date?.Date, cinemaId));
		}

		public static string BuildEventSessionMessage(string eventTitle, string cinemaName, string eventId, List<SessionItemViewModel> sessions)
		{
			return BuildSessionsMessage(eventTitle, cinemaName, sessions, new EventDetailsLink().CreateLink(eventId));
		}

		private static string BuildSessionsMessage(string title, string cinemaName, List<SessionItemViewModel> sessions, string link)
		{
			var message = new StringBuilder();
			message.AppendLine(title);
			message.AppendLine(cinemaName);
			foreach (var session in sessions)
			{
				// Each session takes one line: its date in the current culture's short date and
				// time pattern ("g"), then its name.
				message.AppendLine($"{session.Date:g} {session.Name}");
			}
			AppendLinks(message, link);
			return message.ToString();
		}

		private static void AppendLinks(StringBuilder message, string link)
		{
			message.AppendLine();
			message.AppendLine(StringResources.TicketSharingTemplate_OpenMovieLink);
			message.AppendLine(link);
			message.AppendLine();
			message.AppendLine(StringResources.SharingTemplate_LinkToAppCaption);
			message.AppendLine(LinkToAppStore);
		}
	}
}
