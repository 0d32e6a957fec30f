// Stand-in for the app's own backend API server, which can't be had: the catalogue (movies, events,
// cinemas, sessions, filters, date lists, search, locations, documents) filtered as each query asks.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;

namespace ElviniaApi
{
    public static class CatalogueEndpoints
    {
        public static void Map(WebApplication app)
        {
            // Movie lists by location (v1 wraps each movie as {"master": …}, v2 does not).
            app.On("GET", "/api/v1/movies", c => c.Corporate(NowPlaying(c, c.CinemasIn(c.QueryInt("location")))));
            app.On("GET", "/api/v2/movies", c => NowPlaying(c, c.CinemasIn(c.QueryInt("location"))).Select(c.MovieJson).ToList());
            app.On("GET", "/api/v1/movies/top", c => c.Corporate(NowPlaying(c, c.CinemasIn(c.QueryInt("location"))).Where(m => m.Top)));
            app.On("GET", "/api/v2/movies/top", c => NowPlaying(c, c.CinemasIn(c.QueryInt("location"))).Where(m => m.Top).Select(c.MovieJson).ToList());
            app.On("GET", "/api/v1/movies/coming-soon", c => c.Corporate(ComingSoon(c)));
            app.On("GET", "/api/v1/movies/{id}", c => c.MovieDetailsJson(c.MovieById(c.Route("id"))));
            app.On("GET", "/api/v1/movies/grouped-by-corporate-id/{corporateId}/sessions", c =>
                c.DateSessionsJson(Filtered(c, c.SessionsIn(c.CinemasIn(c.QueryInt("location")), c.QueryDate("date")), c.Route("corporateId"))));
            app.On("GET", "/api/v2/movies/{id}/sessions", c =>
                c.DateSessionsJson(Filtered(c, c.SessionsIn(c.CinemasIn(c.QueryInt("location")), c.QueryDate("date")), c.Route("id"))));
            app.On("GET", "/api/v1/movies/filters/list", c => new
            {
                technologies = c.S.Seed.Technologies.Select(f => new { name = f.Name, id = f.Name, label = f.Label ?? f.Name }).ToList(),
                versions = c.S.Seed.Versions.Select(f => new { name = f.Name, id = f.Name, label = f.Label ?? f.Name }).ToList()
            });
            app.On("POST", "/api/v1/movies/search/advanced", c => Search(c, c.SessionsIn(c.CinemasIn(c.QueryInt("location")), c.QueryDate("date"))));
            app.On("GET", "/api/v1/genres", c => c.S.Seed.Genres.Select(g => new { id = g.Id, name = g.Name }).ToList());

            // Date and month lists the filters offer.
            app.On("GET", "/api/v1/sessions/filters/dates/list", c =>
                Dates(c, c.SessionsIn(c.CinemasIn(c.QueryInt("location")), null), c.Query("corporateFilmId"), c.Query("cinemaId")));
            app.On("GET", "/api/v2/movies/filters/dates/list", c =>
                Dates(c, c.SessionsIn(c.CinemasIn(c.QueryInt("location")), null), c.Query("id"), c.Query("cinemaId")));
            app.On("GET", "/api/v1/movies/filters/months/list", c => MovieMonths(c, c.Query("corporateFilmId")));
            app.On("GET", "/api/v2/movies/filters/months/list", c => MovieMonths(c, c.Query("id")));
            app.On("GET", "/api/v1/events/filters/months/list", c => Months(c.S.Seed.Events
                .SelectMany(e => Enumerable.Range(e.StartDay, e.EndDay - e.StartDay + 1))
                .Select(d => DateTime.Today.AddDays(d))));

            // Events.
            app.On("GET", "/api/v1/events", c => Events(c, c.SessionsIn(c.CinemasIn(c.QueryInt("location")), null)));
            app.On("GET", "/api/v1/events/{id}", c => c.EventJson(c.EventById(c.Route("id"))));
            app.On("GET", "/api/v2/events/{id}/movies", c =>
            {
                var e = c.EventById(c.Route("id"));
                var date = c.QueryDate("date");
                return e.Movies.Select(c.MovieById)
                    .Where(m => date == null || c.S.Upcoming.Any(s => s.Event == e && s.Movie == m && s.Showtime.Date == date))
                    .Select(c.MovieDetailsJson).ToList();
            });
            app.On("GET", "/api/v2/events/{id}/movies/{movieId}/sessions", c =>
            {
                var e = c.EventById(c.Route("id"));
                var movie = c.MovieById(c.Route("movieId"));
                return c.SessionsIn(c.S.Seed.Cinemas, c.QueryDate("date"))
                    .Where(s => s.Event == e && s.Movie == movie)
                    .GroupBy(s => s.Cinema)
                    .Select(g => new { sessions = c.DateSessionsJson(g), id = g.Key.Id, name = g.Key.Name, preselling = movie.OpeningDay > 0, favorite = c.IsFavorite(g.Key) })
                    .ToList();
            });

            // Cinemas, sessions and what they show.
            app.On("GET", "/api/v1/cinemas", c => c.S.Seed.Cinemas.Select(c.CinemaJson).ToList());
            app.On("GET", "/api/v1/cinemas/with-movies", c => CinemasWithMovies(c, c.CinemasIn(c.QueryInt("locationId"))));
            app.On("GET", "/api/v1/cinemas/{id}", c => c.CinemaJson(c.CinemaById(c.Route("id"))));
            app.On("GET", "/api/v1/cinemas/{id}/movies", c =>
            {
                var sessions = c.SessionsIn(new[] { c.CinemaById(c.Route("id")) }, c.QueryDate("date")).ToList();
                return Call.Distinct(sessions).Select(m => c.MovieSessionsJson(m, sessions)).ToList();
            });
            app.On("GET", "/api/v1/cinemas/{cinemaId}/sessions/{sessionId}/area-categories", c =>
            {
                var session = OrderEndpoints.LocalSession(c, c.Route("cinemaId"), c.Route("sessionId"));
                var areas = c.S.SeatsOf(session).Select(s => s.Area).Distinct().OrderBy(a => a);
                return new[]
                {
                    new
                    {
                        areaCategories = areas.Select(a => c.S.Seed.AreaCategories[a]).Select(a => new
                        {
                            id = a.Id, displayName = a.DisplayName, categoryColor = a.CategoryColor, image = c.Url(a.Image), title = a.Title, description = a.Description
                        }).ToList()
                    }
                };
            });
            app.On("GET", "/api/v1/sessions/{id}", c =>
            {
                var session = c.SessionById(c.Route("id"));
                var user = c.OptionalUser();
                return new
                {
                    scheduledFilm = c.ScheduledFilmJson(session),
                    session = c.SessionJson(session),
                    restrictions = c.RestrictionsJson(),
                    userBalance = user == null ? null : c.BalanceJson(user),
                    hasChildTickets = !session.Movie.ForAdultsOnly && c.S.Seed.TicketTypes.Any(t => t.Child)
                };
            });
            app.On("GET", "/api/v1/restrictions", c => new[] { c.RestrictionsJson() });
            app.On("GET", "/api/v1/locations", c => c.S.Seed.Locations.Select(l => new { id = l.Id.ToString(), name = l.Name, type = "Location" }).ToList());
            app.On("GET", "/api/v1/localityROU", c => new { Success = true, List = c.S.Seed.Localities });
            app.On("GET", "/api/v1/cityROU", c =>
            {
                var cities = c.S.Seed.Cities.GetValueOrDefault(c.Query("judet") ?? string.Empty);
                return new { Success = cities != null, List = (cities ?? new List<string>()).Select(n => new { Nume = n }).ToList() };
            });
            app.On("GET", "/api/v1/information/legal-info", c => c.S.Seed.Documents);
            app.On("GET", "/api/v1/information/contact-help", c => c.S.Seed.ContactHelp);
            app.On("GET", "/api/v1/information/feedback", c => c.S.Seed.Feedback);

            // The favourites variants: a cinema id, or else the caller's favourite cinemas.
            app.On("GET", "/api/v1/users/movies/favorite/obsolete", c => c.Corporate(NowPlaying(c, c.FavoriteScope(c.Query("cinemaId")))));
            app.On("GET", "/api/v1/users/movies/favorite", c => NowPlaying(c, c.FavoriteScope(c.Query("cinemaId"))).Select(c.MovieJson).ToList());
            app.On("GET", "/api/v1/users/movies/upcomming", c => c.Corporate(ComingSoon(c)));
            app.On("GET", "/api/v1/users/movies/top", c =>
            {
                var sessions = c.SessionsIn(c.FavoriteScope(c.Query("cinemaId")), c.QueryDate("date")).Where(s => s.Movie.Top && !s.Movie.EventOnly).ToList();
                return Call.Distinct(sessions).Select(m => c.MovieSessionsJson(m, sessions)).ToList();
            });
            app.On("GET", "/api/v1/users/movies/events", c => Events(c, c.SessionsIn(c.FavoriteScope(c.Query("cinema")), null)));
            app.On("GET", "/api/v1/users/movies/cinemas-with-movies", c => CinemasWithMovies(c, c.FavoriteScope(c.Query("cinemaId"))));
            app.On("GET", "/api/v1/users/movies/sessions/available", c =>
                Dates(c, c.SessionsIn(c.FavoriteScope(c.Query("cinemaId")), null), c.Query("movieId"), null));
            app.On("POST", "/api/v1/users/movies/search", c => Search(c, c.SessionsIn(c.FavoriteScope(c.Query("cinema")), c.QueryDate("date"))));
            app.On("GET", "/api/v1/users/movies/grouped-by-corporate-id/{corporateId}/sessions", c =>
                c.DateSessionsJson(Filtered(c, c.SessionsIn(c.FavoriteScope(c.Query("cinemaId")), c.QueryDate("date")), c.Route("corporateId"))));
            app.On("GET", "/api/v1/users/movies/{movieId}/sessions", c =>
                c.DateSessionsJson(Filtered(c, c.SessionsIn(c.FavoriteScope(c.Query("cinemaId")), c.QueryDate("date")), c.Route("movieId"))));
        }

        /// <summary>Films (not event-only ones) with sessions in the cinemas, on the asked date or from today on.</summary>
        private static IEnumerable<Movie> NowPlaying(Call c, IEnumerable<Cinema> cinemas)
        {
            c.OptionalUser();
            var date = c.QueryDate("date");
            return Call.Distinct(c.SessionsIn(cinemas, date).Where(s => !s.Movie.EventOnly && (date != null || s.Movie.OpeningDay <= 0)));
        }

        /// <summary>Films still to open; a date narrows them to those opening in its month.</summary>
        private static IEnumerable<Movie> ComingSoon(Call c)
        {
            c.OptionalUser();
            var date = c.QueryDate("date");
            return c.S.Seed.Movies
                .Where(m => m.OpeningDay > 0 && !m.EventOnly)
                .Where(m => date == null || (c.S.Opening(m).Year == date.Value.Year && c.S.Opening(m).Month == date.Value.Month))
                .OrderBy(m => m.OpeningDay).ThenBy(m => m.Title);
        }

        private static IEnumerable<Session> Filtered(Call c, IEnumerable<Session> sessions, string movieId)
        {
            var movie = c.MovieById(movieId);
            var techs = c.QueryFilter("technology");
            var versions = c.QueryFilter("version");
            return sessions.Where(s => s.Movie == movie && (techs.Count == 0 || techs.Contains(s.Technology)) && (versions.Count == 0 || versions.Contains(s.Version)));
        }

        private static object Search(Call c, IEnumerable<Session> sessions)
        {
            c.OptionalUser();
            var title = c.Str("title")?.Trim();
            var techs = c.Strings("technology");
            var versions = c.Strings("version");
            var found = sessions.Where(s =>
                (string.IsNullOrEmpty(title) || s.Movie.Title.Contains(title, StringComparison.OrdinalIgnoreCase) || (s.Movie.OriginalTitle?.Contains(title, StringComparison.OrdinalIgnoreCase) ?? false))
                && (techs.Count == 0 || techs.Contains(s.Technology))
                && (versions.Count == 0 || versions.Contains(s.Version)));
            return Call.Distinct(found).Select(c.MovieDetailsJson).ToList();
        }

        private static object Dates(Call c, IEnumerable<Session> sessions, string movieId, string cinemaId)
        {
            var movie = string.IsNullOrEmpty(movieId) ? null : c.MovieById(movieId);
            var comingSoon = c.QueryBool("comingSoon");
            var top = c.QueryBool("top");
            return sessions
                .Where(s => (movie == null || s.Movie == movie) && (cinemaId == null || s.Cinema.Id == cinemaId)
                    && (!comingSoon || s.Movie.OpeningDay > 0) && (!top || s.Movie.Top))
                .Select(s => s.Showtime.Date).Distinct().OrderBy(d => d)
                .Select(State.Day).ToList();
        }

        private static object MovieMonths(Call c, string movieId)
        {
            var comingSoon = c.QueryBool("comingSoon");
            if (string.IsNullOrEmpty(movieId))
            {
                return comingSoon
                    ? Months(c.S.Seed.Movies.Where(m => m.OpeningDay > 0 && !m.EventOnly).Select(c.S.Opening))
                    : Months(c.S.Upcoming.Select(s => s.Showtime.Date));
            }
            var movie = c.MovieById(movieId);
            var days = c.S.Upcoming.Where(s => s.Movie == movie).Select(s => s.Showtime.Date);
            return Months(comingSoon && movie.OpeningDay > 0 ? days.Append(c.S.Opening(movie)) : days);
        }

        private static object Months(IEnumerable<DateTime> days) => days
            .Select(d => new DateTime(d.Year, d.Month, 1)).Distinct().OrderBy(d => d)
            .Select(State.Day).ToList();

        /// <summary>Events with sessions in the sessions given; a date (the app's month filter) narrows them to its month.</summary>
        private static object Events(Call c, IEnumerable<Session> sessions) => sessions
            .Where(s => s.Event != null && (c.QueryDate("date") is not DateTime month || (s.Showtime.Year == month.Year && s.Showtime.Month == month.Month)))
            .Select(s => s.Event).Distinct()
            .OrderBy(e => e.StartDay).ThenBy(e => e.Title)
            .Select(c.EventJson).ToList();

        private static object CinemasWithMovies(Call c, IEnumerable<Cinema> cinemas)
        {
            var date = c.QueryDate("date");
            return cinemas.OrderBy(x => x.Name).Select(cinema => new
            {
                cinema = c.CinemaJson(cinema),
                movies = Call.Distinct(c.SessionsIn(new[] { cinema }, date)).Select(c.MovieJson).ToList()
            }).ToList();
        }
    }
}
