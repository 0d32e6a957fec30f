/*
 * Builds and handles links to a movie's cinema details, with the movie id in the path and cinema,
 * session and date as optional query values.
 */
using System;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.ViewModels.CinemaDetails;

namespace Elvinia.Tickets.Services.DeepLinks
{
    public class MovieDetailsLink : DeepLinkMapping
    {
        // Keys
        private const string MovieIdParameterName = "movieId";
        private const string DateFormat = "yyyy-MM-dd";

        public MovieDetailsLink()
        {
            PathPattern = "deeplinks/movie/{movieId}";
        }

        /// <summary>
        /// Empty cinema or session ids and a null date are left out; for example movieId 42 with
        /// cinemaId 7 gives HostPart plus deeplinks/movie/42?cinemaId=7.
        /// </summary>
        public string CreateLink(string movieId, DateTime? date=null, string cinemaId=null, string sessionId=null)
        {
            var parameters = new QueryParametersCollection();

            parameters[MovieIdParameterName] = movieId;
            if (!String.IsNullOrEmpty(cinemaId))
            {
                parameters["cinemaId"] = cinemaId;
            }
            if (!String.IsNullOrEmpty(sessionId))
            {
                parameters["sessionId"] = sessionId;
            }
            if (date != null)
            {
                parameters["date"] = date.Value.ToString(DateFormat);
            }
            return CreateLink(parameters);
        }

        public override void OnLinkParsed(DeepLinkParsingResult result)
        {
            // A successful TryParse always records movieId, even as an empty string.
            if (!result.Parameters.ContainsKey(MovieIdParameterName) ) return;
            var parameters = new CinemaDetailsParameters()
            {
                MovieId = result.Parameters[MovieIdParameterName],
                CinemaId = result.Parameters["cinemaId"]
            };
            // A date that is missing or does not parse leaves SelectedDate unset and navigation
            // still proceeds.
            if (result.Parameters.ContainsKey("date") && DateTime.TryParse(result.Parameters["date"], out var date))
            {
                parameters.SelectedDate = date;
            }
            NavigationService.CoreMethods.PushPageModel<CinemaDetailsViewModel>(parameters, false, true);
        }
    }
}
