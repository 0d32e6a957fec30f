// Stand-in for the app's own backend API server, which can't be had: the in-memory state it keeps
// for the run (catalogue seeded from seed.json, accounts, tokens, orders, bookings, payments).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ElviniaApi
{
    public class ApiError : Exception
    {
        public ApiError(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; }
    }

    public class Seed
    {
        public ScheduleSeed Schedule { get; set; }
        public RestrictionsSeed Restrictions { get; set; }
        public int BonusDiscountPercent { get; set; }
        public double PointsPerCurrencyUnit { get; set; }
        public string HelpInfo { get; set; }
        public List<Location> Locations { get; set; }
        public List<Genre> Genres { get; set; }
        public List<FilterItem> Technologies { get; set; }
        public List<FilterItem> Versions { get; set; }
        public List<TicketType> TicketTypes { get; set; }
        public List<AreaCategory> AreaCategories { get; set; }
        public Dictionary<string, List<string>> Layouts { get; set; }
        public List<Cinema> Cinemas { get; set; }
        public List<Movie> Movies { get; set; }
        public List<Event> Events { get; set; }
        public JsonArray Documents { get; set; }
        public JsonObject ContactHelp { get; set; }
        public JsonObject Feedback { get; set; }
        public Dictionary<string, string> InfoPages { get; set; }
        public List<Reward> Rewards { get; set; }
        public List<RechargeItem> RechargeItems { get; set; }
        public JsonArray Localities { get; set; }
        public Dictionary<string, List<string>> Cities { get; set; }
        public List<NotificationSeed> Notifications { get; set; }
        public List<User> Users { get; set; }
    }

    public class ScheduleSeed { public int Days { get; set; } public List<string> Times { get; set; } }

    public class RestrictionsSeed
    {
        public int OrderTTL { get; set; }
        public int OrderPaymentTTL { get; set; }
        public int YellowSessionTTL { get; set; }
        public int RedSessionTTL { get; set; }
        public int MaxTickets { get; set; }
        public int MaxBonusCardTickets { get; set; }
        public int MaxReservedTickets { get; set; }
        public int MaxReservedBonusTickets { get; set; }
        public string CurrencyCodeOne { get; set; }
        public string CurrencyCodeTwo { get; set; }
        public bool ActivateCurrencyTwo { get; set; }
        public float CurrencyConversionFactor { get; set; }
    }

    public class Location { public int Id { get; set; } public string Name { get; set; } }
    public class Genre { public string Id { get; set; } public string Name { get; set; } }
    public class FilterItem { public string Name { get; set; } public string Label { get; set; } }
    public class TicketType { public string Code { get; set; } public string Description { get; set; } public int PriceInCents { get; set; } public bool Child { get; set; } }
    public class SocialLink { public string Title { get; set; } public string Url { get; set; } }
    public class Hall { public string Id { get; set; } public string Name { get; set; } public string Layout { get; set; } }
    public class Reward { public string NameAlt { get; set; } public int PointsCost { get; set; } public string Image { get; set; } }
    public class NotificationSeed { public string Title { get; set; } public string Message { get; set; } public string Type { get; set; } public string Subject { get; set; } public string Image { get; set; } public int AgeHours { get; set; } }

    public class RechargeItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int PriceInCents { get; set; }
        public int? ValueInCents { get; set; }
    }

    public class AreaCategory
    {
        public int Id { get; set; }
        public string DisplayName { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string CategoryColor { get; set; }
        public string Image { get; set; }
        public int SurchargeInCents { get; set; }
    }

    public class Cinema
    {
        public string Id { get; set; }
        public int LocationId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string PhoneNumber { get; set; }
        public string ArrivalInfo { get; set; }
        public string ParkingInfo { get; set; }
        public string PublicTransport { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string WorkingHours { get; set; }
        public string Hint { get; set; }
        public bool IsDriveInCinema { get; set; }
        public string Image { get; set; }
        public List<string> Gallery { get; set; } = new List<string>();
        public List<SocialLink> Social { get; set; } = new List<SocialLink>();
        public List<string> Technologies { get; set; } = new List<string>();
        public List<Hall> Halls { get; set; } = new List<Hall>();
    }

    public class Movie
    {
        public string Id { get; set; }
        public string CorporateFilmId { get; set; }
        public string Title { get; set; }
        public string OriginalTitle { get; set; }
        public string Rating { get; set; }
        public string RatingDescription { get; set; }
        public string Description { get; set; }
        public int RunTime { get; set; }
        public int OpeningDay { get; set; }
        public bool Top { get; set; }
        public bool ForAdultsOnly { get; set; }
        public bool EventOnly { get; set; }
        public List<string> Actors { get; set; } = new List<string>();
        public List<string> Genres { get; set; } = new List<string>();
        public List<string> Technologies { get; set; } = new List<string>();
        public List<string> Versions { get; set; } = new List<string>();
        public double? AvgRating { get; set; }
        public int? NrOfRating { get; set; }
        public string TrailerKey { get; set; }
    }

    public class Event
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string ShortDescription { get; set; }
        public string LongDescription { get; set; }
        public string Picture { get; set; }
        public string Poster { get; set; }
        public List<string> Gallery { get; set; } = new List<string>();
        public int StartDay { get; set; }
        public int EndDay { get; set; }
        public List<string> Movies { get; set; } = new List<string>();
        public List<string> Cinemas { get; set; } = new List<string>();
        public List<string> Times { get; set; } = new List<string>();
    }

    public class SeatDef { public int Row; public int Col; public int Number; public int Area; public bool Wheelchair; public string RowName; }

    public class Session
    {
        public string Id { get; set; }
        public string LocalId { get; set; }
        public Cinema Cinema { get; set; }
        public Hall Hall { get; set; }
        public Movie Movie { get; set; }
        public Event Event { get; set; }
        public DateTimeOffset Showtime { get; set; }
        public string Technology { get; set; }
        public string Version { get; set; }
    }

    public class User
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string MobilePhone { get; set; }
        public string Address1 { get; set; }
        public string City { get; set; }
        public string Suburb { get; set; }
        public string ZipCode { get; set; }
        public string WorkZipCode { get; set; }
        public string Gender { get; set; }
        public bool? SendNewsletter { get; set; }
        public bool? ContactByThirdParty { get; set; }
        public bool? WishToReceiveSMS { get; set; }
        public string AppleUserId { get; set; }
        public bool Activated { get; set; } = true;
        public string CardType { get; set; } = "Free";
        public string CardNumber { get; set; }
        public float CardBalance { get; set; }
        public int BonusPoints { get; set; }
        public int BonusPointsToExpire { get; set; }
        public int FreeTickets { get; set; }
        public int BlackStatus { get; set; }
        public int BlackStatusTotal { get; set; }
        public int BlackStatusToExpire { get; set; }
        public DateTime CardExpiry { get; set; }
        public List<string> FavoriteCinemas { get; set; } = new List<string>();
        public List<string> FavoriteGenres { get; set; } = new List<string>();
        public List<WatchItem> Watchlist { get; } = new List<WatchItem>();
        public List<Note> Notifications { get; } = new List<Note>();
        public List<Dictionary<string, object>> History { get; } = new List<Dictionary<string, object>>();
        public bool HasCard => CardType != "Free" && !string.IsNullOrEmpty(CardNumber);
    }

    public class WatchItem { public string Id; public bool IsEvent; public string ItemId; }

    public class Note
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Type { get; set; }
        public string Subject { get; set; }
        public string Image { get; set; }
        public DateTimeOffset SentDate { get; set; }
        public bool IsRead { get; set; }
    }

    public class Token { public string Value; public User User; public DateTimeOffset Expires; }

    public class SeatTicket
    {
        public SeatDef Seat;
        public string Code;
        public string Description;
        public int PriceInCents;
        public bool Child;
        public bool Loyalty;
    }

    public enum OrderState { Open, Paying, Reserved, Paid, Cancelled, Expired }

    public class Order
    {
        public string Id { get; set; }
        public User User { get; set; }
        public string CinemaId { get; set; }
        public Session Session { get; set; }
        public bool IsBonusCard { get; set; }
        public List<SeatTicket> Tickets { get; set; } = new List<SeatTicket>();
        public DateTimeOffset Expires { get; set; }
        public OrderState Status { get; set; }
        public string Email { get; set; }
        public Booking Booking { get; set; }
        public int TotalCents => Tickets.Sum(t => t.PriceInCents);
        public bool HoldsSeats => Status == OrderState.Open || Status == OrderState.Paying;
    }

    public class Booking
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public Order Order { get; set; }
        public User User { get; set; }
        public Session Session { get; set; }
        public List<SeatTicket> Tickets { get; set; }
        public int TotalCents { get; set; }
        public bool IsPaid { get; set; }
        public bool BonusCardBound { get; set; }
        public bool Cancelled { get; set; }
        public bool RedemptionInProgress { get; set; }
    }

    public class Payment
    {
        public string Id { get; set; }
        public string Kind { get; set; }
        public Order Order { get; set; }
        public Booking Booking { get; set; }
        public RechargeItem RechargeItem { get; set; }
        public User User { get; set; }
        public int AmountCents { get; set; }
        public bool Paid { get; set; }
        public bool Failed { get; set; }
    }

    public class PushDevice { public string Uuid; public string PlatformId; public string Token; public User User; }

    public class Mail { public string To { get; set; } public string Subject { get; set; } public string Body { get; set; } }

    /// <summary>
    /// Everything the server knows. Endpoints run under a lock on this object; tests that touch it
    /// directly while the server runs should lock it too.
    /// </summary>
    public class State
    {
        private int _nextId = 1000;

        public State(string seedFile)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true };
            Seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedFile), options);
            foreach (var pair in Seed.Layouts)
            {
                Layouts[pair.Key] = ParseLayout(pair.Value);
            }
            BuildSessions();
            foreach (var user in Seed.Users)
            {
                AddUser(user);
            }
        }

        public Seed Seed { get; }
        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);
        public Dictionary<string, List<SeatDef>> Layouts { get; } = new Dictionary<string, List<SeatDef>>();
        public List<Session> Sessions { get; } = new List<Session>();
        public List<User> Users { get; } = new List<User>();
        public Dictionary<string, Token> Tokens { get; } = new Dictionary<string, Token>();
        public Dictionary<string, User> RefreshTokens { get; } = new Dictionary<string, User>();
        public Dictionary<string, Order> Orders { get; } = new Dictionary<string, Order>();
        public List<Booking> Bookings { get; } = new List<Booking>();
        public Dictionary<string, Payment> Payments { get; } = new Dictionary<string, Payment>();
        public Dictionary<string, PushDevice> Devices { get; } = new Dictionary<string, PushDevice>();
        public List<Mail> Outbox { get; } = new List<Mail>();

        public DateTimeOffset Now => DateTimeOffset.Now;
        public IEnumerable<Session> Upcoming => Sessions.Where(s => s.Showtime > Now);
        public RestrictionsSeed Rules => Seed.Restrictions;

        public string NewId(string prefix = "") => prefix + (++_nextId).ToString(CultureInfo.InvariantCulture);

        public static string RandomToken(int bytes = 24) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

        public static DateTimeOffset Day(DateTime date) => new DateTimeOffset(date.Date, TimeZoneInfo.Local.GetUtcOffset(date.Date));

        public static DateTimeOffset At(DateTime date, string time)
        {
            var local = date.Date + TimeSpan.ParseExact(time, @"hh\:mm", CultureInfo.InvariantCulture);
            return new DateTimeOffset(local, TimeZoneInfo.Local.GetUtcOffset(local));
        }

        public DateTime Opening(Movie movie) => DateTime.Today.AddDays(movie.OpeningDay);

        private static List<SeatDef> ParseLayout(List<string> rows)
        {
            var seats = new List<SeatDef>();
            for (var r = 0; r < rows.Count; r++)
            {
                var number = 0;
                for (var c = 0; c < rows[r].Length; c++)
                {
                    var kind = rows[r][c];
                    if (kind == '.')
                    {
                        continue;
                    }
                    seats.Add(new SeatDef { Row = r, Col = c, Number = ++number, Area = kind == 'V' ? 1 : 0, Wheelchair = kind == 'W', RowName = ((char)('A' + r)).ToString() });
                }
            }
            return seats;
        }

        private void BuildSessions()
        {
            var today = DateTime.Today;
            var times = Seed.Schedule.Times;
            var regular = Seed.Movies.Where(m => !m.EventOnly).ToList();
            var counters = new Dictionary<string, int>();
            for (var ci = 0; ci < Seed.Cinemas.Count; ci++)
            {
                var cinema = Seed.Cinemas[ci];
                counters[cinema.Id] = 1000;
                for (var hi = 0; hi < cinema.Halls.Count; hi++)
                {
                    for (var d = 0; d < Seed.Schedule.Days; d++)
                    {
                        for (var ti = 0; ti < times.Count; ti++)
                        {
                            if ((cinema.IsDriveInCinema && ti < times.Count - 2) || (ci + hi + ti + d) % 4 == 0)
                            {
                                continue;
                            }
                            var candidates = regular.Where(m => m.OpeningDay <= d && m.Technologies.Any(cinema.Technologies.Contains)).ToList();
                            var movie = candidates[(ci * 5 + hi * 3 + d * 2 + ti) % candidates.Count];
                            AddSession(cinema, cinema.Halls[hi], movie, null, At(today.AddDays(d), times[ti]), d + ti, counters);
                        }
                    }
                }
            }
            foreach (var e in Seed.Events)
            {
                for (var d = Math.Max(0, e.StartDay); d <= e.EndDay && d < Seed.Schedule.Days; d++)
                {
                    foreach (var cinema in Seed.Cinemas.Where(c => e.Cinemas.Contains(c.Id)))
                    {
                        for (var mi = 0; mi < e.Movies.Count; mi++)
                        {
                            var movie = Seed.Movies.First(m => m.Id == e.Movies[mi]);
                            foreach (var time in e.Times)
                            {
                                AddSession(cinema, cinema.Halls[mi % cinema.Halls.Count], movie, e, At(today.AddDays(d), time).AddMinutes(mi * 15), d, counters);
                            }
                        }
                    }
                }
            }
            Sessions.Sort((a, b) => a.Showtime.CompareTo(b.Showtime));
        }

        private void AddSession(Cinema cinema, Hall hall, Movie movie, Event e, DateTimeOffset showtime, int variant, Dictionary<string, int> counters)
        {
            var techs = movie.Technologies.Where(cinema.Technologies.Contains).DefaultIfEmpty(movie.Technologies.FirstOrDefault() ?? "2D").ToList();
            var localId = (++counters[cinema.Id]).ToString(CultureInfo.InvariantCulture);
            Sessions.Add(new Session
            {
                Id = cinema.Id + "-" + localId,
                LocalId = localId,
                Cinema = cinema,
                Hall = hall,
                Movie = movie,
                Event = e,
                Showtime = showtime,
                Technology = techs[variant % techs.Count],
                Version = movie.Versions.Count == 0 ? null : movie.Versions[variant % movie.Versions.Count]
            });
        }

        public User AddUser(User user)
        {
            user.Id = NewId("u");
            if (user.HasCard && user.CardExpiry == default)
            {
                user.CardExpiry = DateTime.Today.AddYears(2);
            }
            foreach (var n in Seed.Notifications)
            {
                user.Notifications.Add(new Note { Id = int.Parse(NewId()), Title = n.Title, Message = n.Message, Type = n.Type, Subject = n.Subject, Image = n.Image, SentDate = Now.AddHours(-n.AgeHours) });
            }
            Users.Add(user);
            return user;
        }

        public User FindUser(string email) => Users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        public (string Token, string Refresh) IssueTokens(User user)
        {
            var token = new Token { Value = RandomToken(), User = user, Expires = Now + TokenLifetime };
            Tokens[token.Value] = token;
            var refresh = RandomToken(32);
            RefreshTokens[refresh] = user;
            return (token.Value, refresh);
        }

        /// <summary>
        /// An absent header or a bare "Bearer" is anonymous (null); an unknown or expired token is
        /// a 401.
        /// </summary>
        public User Authenticate(string header)
        {
            var value = header?.Trim() ?? string.Empty;
            if (value.StartsWith("Bearer", StringComparison.OrdinalIgnoreCase))
            {
                value = value.Substring(6).Trim();
            }
            if (value.Length == 0)
            {
                return null;
            }
            if (!Tokens.TryGetValue(value, out var token) || !Users.Contains(token.User))
            {
                throw new ApiError(401, "Invalid JWT Token");
            }
            if (token.Expires <= Now)
            {
                throw new ApiError(401, "Expired JWT Token");
            }
            return token.User;
        }

        public string SessionStatus(Session session)
        {
            var left = (session.Showtime - Now).TotalSeconds;
            return left <= 0 ? "grey" : left <= Rules.RedSessionTTL ? "red" : left <= Rules.YellowSessionTTL ? "yellow" : string.Empty;
        }

        public List<SeatDef> SeatsOf(Session session) => Layouts[session.Hall.Layout];

        /// <summary>
        /// Seats of a session held by live orders or by bookings, with what holds them. Orders past
        /// their time-to-live are expired here, which releases their seats.
        /// </summary>
        public Dictionary<SeatDef, object> Held(Session session)
        {
            var held = new Dictionary<SeatDef, object>();
            foreach (var order in Orders.Values.Where(o => o.Session == session && o.HoldsSeats))
            {
                if (order.Expires <= Now)
                {
                    order.Status = OrderState.Expired;
                    continue;
                }
                order.Tickets.ForEach(t => held[t.Seat] = order);
            }
            foreach (var booking in Bookings.Where(b => b.Session == session && !b.Cancelled))
            {
                booking.Tickets.ForEach(t => held[t.Seat] = booking);
            }
            return held;
        }

        public int ReservedSeats(User user, bool bonus) => Bookings
            .Where(b => b.User == user && !b.IsPaid && !b.Cancelled && b.BonusCardBound == bonus && b.Session.Showtime > Now)
            .Sum(b => b.Tickets.Count);

        public Booking CreateBooking(Order order, bool paid, bool bonusCard)
        {
            var booking = new Booking
            {
                Id = NewId(),
                Code = RandomToken(5).ToUpperInvariant(),
                Order = order,
                User = order.User,
                Session = order.Session,
                Tickets = order.Tickets.ToList(),
                TotalCents = order.TotalCents,
                IsPaid = paid,
                BonusCardBound = bonusCard || order.IsBonusCard
            };
            Bookings.Add(booking);
            order.Booking = booking;
            order.Status = paid ? OrderState.Paid : OrderState.Reserved;
            return booking;
        }

        /// <summary>Records a paid ticket purchase in the buyer's bonus card history and credits points.</summary>
        public void RecordTicketPurchase(Booking booking, string tender)
        {
            var user = booking.User;
            if (user == null || !user.HasCard)
            {
                return;
            }
            var points = (int)(booking.TotalCents / 100.0 * Seed.PointsPerCurrencyUnit);
            user.BonusPoints += points;
            var items = string.Join(", ", booking.Tickets.GroupBy(t => t.Description).Select(g => g.Count() + " x " + g.Key));
            AddHistory(user, "Tickets", booking.Session.Cinema.Name, booking.Session.Movie.Title, items, booking.TotalCents, points, 0, booking.Tickets.Count, tender, booking.Session.Showtime);
        }

        public void AddHistory(User user, string type, string cinema, string movie, string item, int cents, int points, int credit, int quantity, string tender, DateTimeOffset? sessionDate)
        {
            user.History.Add(new Dictionary<string, object>
            {
                ["transactionDate"] = Now,
                ["cinemaName"] = cinema,
                ["boxOfficeValue"] = cents / 100.0,
                ["pointsRedeemed"] = 0,
                ["pointsEarned"] = points,
                ["statusPointsRedeemed"] = 0,
                ["statusPointsEarned"] = points,
                ["itemName"] = item,
                ["movieName"] = movie,
                ["type"] = type,
                ["paymentInfo"] = new[] { new { cardType = user.CardType, tenderCategory = tender, billingValueCents = cents } },
                ["lineItems"] = sessionDate == null ? new object[0] : new object[] { new { sessionDate = sessionDate.Value, itemName = item, movieName = movie } },
                ["credit"] = credit,
                ["quantity"] = quantity
            });
        }

        /// <summary>
        /// What the payment provider would report once the card payment went through. Only tests
        /// call this, through POST /test/orders/{id}/paid. False if there is no such
        /// pending payment or its order has run out of time.
        /// </summary>
        public bool MarkPaid(string paymentId)
        {
            if (!Payments.TryGetValue(paymentId ?? string.Empty, out var payment) || payment.Failed)
            {
                return false;
            }
            if (payment.Paid)
            {
                return true;
            }
            switch (payment.Kind)
            {
                case "order":
                    var order = payment.Order;
                    if (order.Status != OrderState.Paying || order.Expires <= Now)
                    {
                        payment.Failed = true;
                        order.Status = order.Status == OrderState.Paying ? OrderState.Expired : order.Status;
                        return false;
                    }
                    RecordTicketPurchase(CreateBooking(order, true, false), "Card");
                    break;
                case "redemption":
                    if (payment.Booking.Cancelled)
                    {
                        payment.Failed = true;
                        return false;
                    }
                    payment.Booking.IsPaid = true;
                    payment.Booking.RedemptionInProgress = false;
                    RecordTicketPurchase(payment.Booking, "Card");
                    break;
                case "recharge":
                    var value = payment.RechargeItem.ValueInCents ?? payment.RechargeItem.PriceInCents;
                    payment.User.CardBalance += value / 100f;
                    AddHistory(payment.User, "CardRecharge", null, null, payment.RechargeItem.Name, payment.AmountCents, 0, value / 100, 1, "Card", null);
                    break;
            }
            payment.Paid = true;
            return true;
        }

        public void ExpireTokens(string email)
        {
            foreach (var token in Tokens.Values.Where(t => t.User == FindUser(email)))
            {
                token.Expires = Now.AddSeconds(-1);
            }
        }

        public void ExpireOrder(string orderId)
        {
            if (Orders.TryGetValue(orderId, out var order))
            {
                order.Expires = Now.AddSeconds(-1);
            }
        }

        public Note Notify(string email, string title, string message, string type = "GENERAL", string subject = null)
        {
            var note = new Note { Id = int.Parse(NewId()), Title = title, Message = message, Type = type, Subject = subject, SentDate = Now };
            FindUser(email).Notifications.Add(note);
            return note;
        }
    }
}
