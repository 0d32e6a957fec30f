// Stand-in for the app's own backend API server, which can't be had: one request (query, route,
// body, caller) and the wire shapes of the replies, named as the app's models read them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ElviniaApi
{
    public class Call
    {
        private User _user;
        private bool _authenticated;

        public Call(HttpContext http, State state, JsonNode body)
        {
            Http = http;
            S = state;
            Body = body;
        }

        public HttpContext Http { get; }
        public State S { get; }
        public JsonNode Body { get; }
        public string Base => Http.Request.Scheme + "://" + Http.Request.Host + "/";

        // --- request ---

        public string Route(string name) => Http.GetRouteValue(name)?.ToString();

        public string Query(string name)
        {
            var value = Http.Request.Query[name].ToString();
            return value.Length == 0 ? null : value;
        }

        public int? QueryInt(string name) => int.TryParse(Query(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : (int?)null;

        public bool QueryBool(string name) => bool.TryParse(Query(name), out var b) && b;

        /// <summary>Dates come as "O" round-trip strings (any offset) or as yyyy-MM-dd; the calendar day is what counts.</summary>
        public DateTime? QueryDate(string name)
        {
            var value = Query(name);
            return value != null && value.Length >= 10 && DateTime.TryParseExact(value.Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                ? d
                : (DateTime?)null;
        }

        /// <summary>Values of filter[name][i] keys; the app escapes them twice, so they are unescaped once more here.</summary>
        public List<string> QueryFilter(string name) => Http.Request.Query
            .Where(q => q.Key.StartsWith("filter[" + name + "]", StringComparison.Ordinal))
            .Select(q => Uri.UnescapeDataString(q.Value.ToString()))
            .ToList();

        public bool Has(string key) => Body is JsonObject o && o.ContainsKey(key);

        public string Str(string key) => Body?[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

        public bool? Bool(string key) => Body?[key] is JsonValue v && v.TryGetValue<bool>(out var b) ? b : (bool?)null;

        public int Int(string key) => Body?[key] is JsonValue v && v.TryGetValue<int>(out var i) ? i : 0;

        public List<string> Strings(string key) => (Body?[key] as JsonArray)?.Select(n => n?.ToString()).Where(s => s != null).ToList() ?? new List<string>();

        public JsonArray Array => Body as JsonArray ?? new JsonArray();

        // --- caller ---

        /// <summary>The signed-in caller, or null for an anonymous one. A bad non-empty token throws 401.</summary>
        public User OptionalUser()
        {
            if (!_authenticated)
            {
                _user = S.Authenticate(Http.Request.Headers.Authorization.ToString());
                _authenticated = true;
            }
            return _user;
        }

        public User NeedUser() => OptionalUser() ?? throw new ApiError(401, "JWT Token not found");

        public static ApiError Bad(string message) => new ApiError(400, message);

        public static ApiError NotFound(string what) => new ApiError(404, what + " not found.");

        // --- catalogue lookups ---

        public Cinema CinemaById(string id) => S.Seed.Cinemas.FirstOrDefault(c => c.Id == id) ?? throw NotFound("Cinema");

        public Movie MovieById(string id) => S.Seed.Movies.FirstOrDefault(m => m.Id == id || m.CorporateFilmId == id) ?? throw NotFound("Movie");

        public Event EventById(string id) => S.Seed.Events.FirstOrDefault(e => e.Id == id) ?? throw NotFound("Event");

        public Session SessionById(string id) => S.Sessions.FirstOrDefault(s => s.Id == id) ?? throw NotFound("Session");

        public IEnumerable<Cinema> CinemasIn(int? location) => S.Seed.Cinemas.Where(c => location == null || c.LocationId == location);

        /// <summary>The favourites variants: one cinema if named, else the caller's favourites, else every cinema.</summary>
        public IEnumerable<Cinema> FavoriteScope(string cinemaId)
        {
            if (!string.IsNullOrEmpty(cinemaId))
            {
                return S.Seed.Cinemas.Where(c => c.Id == cinemaId);
            }
            var favorites = OptionalUser()?.FavoriteCinemas;
            return favorites == null || favorites.Count == 0 ? S.Seed.Cinemas : S.Seed.Cinemas.Where(c => favorites.Contains(c.Id));
        }

        public IEnumerable<Session> SessionsIn(IEnumerable<Cinema> cinemas, DateTime? date)
        {
            var set = cinemas.ToHashSet();
            return S.Upcoming.Where(s => set.Contains(s.Cinema) && (date == null || s.Showtime.Date == date.Value.Date));
        }

        public bool IsFavorite(Cinema cinema) => OptionalUser()?.FavoriteCinemas.Contains(cinema.Id) == true;

        // --- wire shapes ---

        public string Url(string path) => string.IsNullOrEmpty(path) || Uri.IsWellFormedUriString(path, UriKind.Absolute) ? path : Base + "media/" + path;

        public Dictionary<string, object> MovieJson(Movie m)
        {
            var user = OptionalUser();
            return new Dictionary<string, object>
            {
                ["id"] = m.Id,
                ["titleCalculated"] = m.Title,
                ["corporateFilmId"] = m.CorporateFilmId,
                ["posterImage"] = Url("posters/" + m.Id + ".png"),
                ["isInWatchlist"] = user == null ? (bool?)null : user.Watchlist.Any(w => !w.IsEvent && w.ItemId == m.Id)
            };
        }

        public Dictionary<string, object> MovieDetailsJson(Movie m)
        {
            var json = MovieJson(m);
            json["titleOriginalCalculated"] = m.OriginalTitle;
            json["rating"] = m.Rating;
            json["ratingDescription"] = m.RatingDescription;
            json["descriptionCalculated"] = m.Description;
            json["descriptionShortCalculated"] = m.Description?.Split(". ")[0].TrimEnd('.') + ".";
            json["runTime"] = m.RunTime;
            json["actors"] = m.Actors;
            json["avgRating"] = m.AvgRating;
            json["nrOfRating"] = m.NrOfRating;
            json["gallery"] = new[] { Url("stills/" + m.Id + "-1.png"), Url("stills/" + m.Id + "-2.png") };
            json["trailers"] = m.TrailerKey == null
                ? new object[0]
                : new object[] { new { trailerKey = m.TrailerKey, videoUrl = Url("trailers/" + m.TrailerKey + ".mp4"), keyframeUrl = Url("trailers/" + m.TrailerKey + ".png") } };
            json["genres"] = m.Genres;
            json["startDate"] = State.Day(S.Opening(m));
            json["technologies"] = new[] { m.Technologies, m.Versions };
            json["ratingGetmesh"] = null;
            json["preselling"] = m.OpeningDay > 0 && S.Upcoming.Any(s => s.Movie == m);
            return json;
        }

        public Dictionary<string, object> MovieSessionsJson(Movie m, IEnumerable<Session> sessions)
        {
            var json = MovieDetailsJson(m);
            json["sessions"] = sessions.Where(s => s.Movie == m).Select(SessionJson).ToList();
            return json;
        }

        public object Corporate(IEnumerable<Movie> movies) => movies.Select(m => new { master = MovieJson(m) }).ToList();

        public static IEnumerable<Movie> Distinct(IEnumerable<Session> sessions) => sessions.Select(s => s.Movie).Distinct().OrderBy(m => m.Title, StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, object> RestrictionsJson()
        {
            var r = S.Rules;
            var user = OptionalUser();
            int Left(int max, bool bonus) => user == null ? max : Math.Max(0, max - S.ReservedSeats(user, bonus));
            return new Dictionary<string, object>
            {
                ["maxBonusCardTickets"] = r.MaxBonusCardTickets,
                ["maxTickets"] = r.MaxTickets,
                ["maxReservedTickets"] = Left(r.MaxReservedTickets, false),
                ["maxReservedBonusTickets"] = Left(r.MaxReservedBonusTickets, true),
                ["orderTTL"] = r.OrderTTL,
                ["orderPaymentTTL"] = r.OrderPaymentTTL,
                ["yellowSessionTTL"] = r.YellowSessionTTL,
                ["redSessionTTL"] = r.RedSessionTTL,
                ["originalRestrictions"] = new { maxBonusCardTickets = r.MaxBonusCardTickets, maxTickets = r.MaxTickets, maxReservedTickets = r.MaxReservedTickets, maxReservedBonusTickets = r.MaxReservedBonusTickets },
                ["currencyCodeOne"] = r.CurrencyCodeOne,
                ["currencyCodeTwo"] = r.CurrencyCodeTwo,
                ["activateCurrencyTwo"] = r.ActivateCurrencyTwo,
                ["currencyConversionFactor"] = r.CurrencyConversionFactor
            };
        }

        public object ScheduledFilmJson(Session s) => new
        {
            cinemaId = s.Cinema.Id,
            title = s.Movie.Title,
            ageRating = s.Movie.Rating,
            ageRatingDescription = s.Movie.RatingDescription,
            corporateId = s.Movie.CorporateFilmId,
            film = MovieDetailsJson(s.Movie)
        };

        public Dictionary<string, object> SessionJson(Session s) => new Dictionary<string, object>
        {
            ["id"] = s.Id,
            ["cinemaId"] = s.Cinema.Id,
            ["cinemaName"] = s.Cinema.Name,
            ["cinemaIsFavorite"] = OptionalUser() == null ? (bool?)null : IsFavorite(s.Cinema),
            ["sessionId"] = s.LocalId,
            ["isAllocatedSeating"] = !s.Cinema.IsDriveInCinema,
            ["showtime"] = s.Showtime,
            ["screenName"] = s.Hall.Name,
            ["status"] = S.SessionStatus(s),
            ["scheduledFilm"] = ScheduledFilmJson(s),
            ["technologies"] = new[] { new[] { s.Technology }, s.Version == null ? new string[0] : new[] { s.Version } },
            ["restrictions"] = RestrictionsJson()
        };

        public object DateSessionsJson(IEnumerable<Session> sessions) => sessions
            .GroupBy(s => s.Showtime.Date)
            .OrderBy(g => g.Key)
            .Select(g => new { date = State.Day(g.Key), sessions = g.Select(SessionJson).ToList() })
            .ToList();

        public Dictionary<string, object> CinemaJson(Cinema c) => new Dictionary<string, object>
        {
            ["id"] = c.Id,
            ["name"] = c.Name,
            ["description"] = c.Description,
            ["address1"] = c.Address1,
            ["address2"] = c.Address2,
            ["phoneNumber"] = c.PhoneNumber,
            ["arrivalInfo"] = c.ArrivalInfo,
            ["parkingInfo"] = c.ParkingInfo,
            ["publicTransport"] = c.PublicTransport,
            ["geo"] = new { latitude = c.Latitude, longitude = c.Longitude },
            ["workingHours"] = c.WorkingHours,
            ["hint"] = c.Hint,
            ["isDriveInCinema"] = c.IsDriveInCinema,
            ["image"] = Url(c.Image),
            ["gallery"] = c.Gallery.Select(Url).ToList(),
            ["social"] = c.Social.Select(l => new { title = l.Title, url = l.Url }).ToList(),
            ["technologies"] = c.Technologies.Select(t => new { title = t }).ToList(),
            ["isFavorite"] = IsFavorite(c)
        };

        public Dictionary<string, object> EventJson(Event e)
        {
            var user = OptionalUser();
            return new Dictionary<string, object>
            {
                ["id"] = e.Id,
                ["title"] = e.Title,
                ["picture"] = Url(e.Picture),
                ["poster"] = Url(e.Poster),
                ["shortDescription"] = e.ShortDescription,
                ["longDescription"] = e.LongDescription,
                ["startDate"] = State.Day(DateTime.Today.AddDays(e.StartDay)),
                ["endDate"] = State.Day(DateTime.Today.AddDays(e.EndDay)),
                ["isInWatchlist"] = user == null ? (bool?)null : user.Watchlist.Any(w => w.IsEvent && w.ItemId == e.Id),
                ["gallery"] = e.Gallery.Select(Url).ToList(),
                ["presellingMovies"] = e.Movies.Select(id => MovieDetailsJson(MovieById(id))).ToList()
            };
        }

        public object WatchlistJson(User u) => new
        {
            movies = u.Watchlist.Where(w => !w.IsEvent).Select(w => new { watchlistId = w.Id, mainId = MovieById(w.ItemId).CorporateFilmId, entity = MovieDetailsJson(MovieById(w.ItemId)) }).ToList(),
            events = u.Watchlist.Where(w => w.IsEvent).Select(w => new { watchlistId = w.Id, eventId = w.ItemId, entity = EventJson(EventById(w.ItemId)) }).ToList()
        };

        public Dictionary<string, object> UserJson(User u) => new Dictionary<string, object>
        {
            ["userName"] = u.Email,
            ["fullName"] = (u.FirstName + " " + u.LastName).Trim(),
            ["email"] = u.Email,
            ["sendNewsletter"] = u.SendNewsletter,
            ["preferredComplexList"] = u.FavoriteCinemas.ToList(),
            ["contactByThirdParty"] = u.ContactByThirdParty,
            ["wishToReceiveSMS"] = u.WishToReceiveSMS,
            ["memberLevelName"] = u.CardType,
            ["cardNumber"] = u.CardNumber,
            ["appleUserId"] = u.AppleUserId,
            ["firstName"] = u.FirstName,
            ["lastName"] = u.LastName,
            ["dateOfBirth"] = u.DateOfBirth,
            ["mobilePhone"] = u.MobilePhone,
            ["address1"] = u.Address1,
            ["city"] = u.City,
            ["suburb"] = u.Suburb,
            ["zipCode"] = u.ZipCode,
            ["workZipCode"] = u.WorkZipCode,
            ["gender"] = u.Gender
        };

        public object BalanceJson(User u)
        {
            var yearEnd = new DateTime(DateTime.Today.Year, 12, 31);
            return new
            {
                cardBalance = u.CardBalance,
                cardType = u.CardType,
                cardNumber = u.CardNumber,
                bonusCardExpiryDate = DateTime.SpecifyKind(u.CardExpiry, DateTimeKind.Unspecified),
                bonusPoints = u.BonusPoints,
                bonusPointsToExpire = u.BonusPointsToExpire,
                bonusPointsExpiry = yearEnd,
                freeTickets = u.FreeTickets,
                blackStatus = u.BlackStatus,
                blackStatusTotal = u.BlackStatusTotal,
                blackStatusToExpire = u.BlackStatusToExpire,
                blackStatusExpiry = yearEnd,
                moviePointCardNumber = (string)null,
                unlimitedCardNumber = (string)null
            };
        }

        public object TicketsInfoJson(List<SeatTicket> tickets) => tickets.Count == 0
            ? null
            : new
            {
                row = string.Join(", ", tickets.Select(t => t.Seat.RowName).Distinct()),
                columns = string.Join(", ", tickets.OrderBy(t => t.Seat.Row).ThenBy(t => t.Seat.Col).Select(t => t.Seat.Number))
            };

        public object OrderJson(Order o) => new
        {
            userSessionId = o.Id,
            orderTotalValueInCents = o.TotalCents,
            session = o.Session == null ? null : SessionJson(o.Session),
            tickets = o.Tickets.Select(t => new
            {
                loyaltyTicket = t.Loyalty,
                ticketDetails = new { ticketTypeCode = t.Code, finalPriceInCents = t.PriceInCents, description = t.Description, isChildOnlyTicket = t.Child },
                seats = new[] { new { rowIndex = t.Seat.Row, columnIndex = t.Seat.Col, areaNumber = t.Seat.Area } }
            }).ToList(),
            ticketsInfo = TicketsInfoJson(o.Tickets)
        };

        public object BookingJson(Booking b)
        {
            var s = b.Session;
            var start = s.Showtime.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
            return new
            {
                id = b.Id,
                cinemaId = s.Cinema.Id,
                code = b.Code,
                sessionStartDate = s.Showtime,
                orderId = b.Order.Id,
                sessionId = s.Id,
                movieId = s.Movie.Id,
                movieName = s.Movie.Title,
                cinemaName = s.Cinema.Name,
                screenName = s.Hall.Name,
                isPaid = b.IsPaid,
                isRedemptionInProgress = b.RedemptionInProgress,
                bonusCardBound = b.BonusCardBound,
                totalPriceCents = b.TotalCents,
                session = SessionJson(s),
                tickets = b.Tickets.Select(t => new { movieName = s.Movie.Title, ticketTypeCode = t.Code, description = t.Description, priceInCents = t.PriceInCents, sessionDateTimeOffset = start }).ToList(),
                ticketsInfo = TicketsInfoJson(b.Tickets),
                posterImage = Url("posters/" + s.Movie.Id + ".png"),
                helpInfo = S.Seed.HelpInfo
            };
        }

        public object NotificationJson(Note n) => new
        {
            id = n.Id,
            title = n.Title,
            message = n.Message,
            subject = n.Subject,
            type = n.Type,
            sentDate = n.SentDate,
            image = Url(n.Image),
            isRead = n.IsRead,
            pushToUsers = new[] { new { readStatus = n.IsRead } }
        };
    }
}
