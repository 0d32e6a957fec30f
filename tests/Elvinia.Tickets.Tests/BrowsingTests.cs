/*
 * Drives the running app as a user would and checks each screen against the same API server the
 * app talks to. Each test resets the app through the shared fixture, then taps, picks and types
 * through the device's Phone, and compares what the view models and screen show with JSON fetched
 * directly by StandIn for the same location, date and query. Lists on both sides go through Sorted
 * so their order does not matter. The fixture is shared by the whole collection, so any filter a
 * test changes is set back in a finally block, and device activity starts are counted before an
 * action and read from that count onwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Android.Content;
using Android.StandIn;
using Elvinia.Tickets.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Elvinia.Tickets.Tests
{
    /// <summary>
    /// Browsing movies, cinemas, events and search as a user does it, checked against what the API
    /// stand-in answers for the same input.
    /// </summary>
    [Collection("App")]
    public class BrowsingTests
    {
        /// <summary>
        /// One client shared by all tests; it sends requests straight to the server, bypassing the
        /// app, to learn what the app should show.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// xUnit gives every test in the "App" collection the same fixture, so the app, its filters
        /// and its sign-in persist from test to test; this is why each test starts with Reset.
        /// </summary>
        private readonly AppFixture _app;

        public BrowsingTests(AppFixture app)
        {
            _app = app;
        }

        private Page Screen => _app.OnMain(() => _app.Phone.CurrentPage);

        /// <summary>
        /// Reads the binding context on the main thread; the `as` cast gives null when the page
        /// holds another model type, so callers wait for the right page before using the result.
        /// </summary>
        private T Model<T>() where T : class => _app.OnMain(() => _app.Phone.CurrentPage.BindingContext as T);

        /// <summary>Taps the text once the screen shows something tappable with it (a page pushed just before may still be on its way).</summary>
        private void Tap(string text) => Assert.True(_app.WaitFor(() => _app.Phone.Tap(text), 5), $"nothing shows \"{text}\" on " + string.Join(" | ", _app.OnMain(() => _app.Phone.Read())));

        /// <summary>Whether the screen shows the text; on the main thread only (inside OnMain or WaitFor).</summary>
        private bool Shown(string text) => _app.Phone.Read().Any(line => line.Contains(text));

        /// <summary>
        /// Shown has to stay off OnMain when it is already on the main thread: OnMain posts the
        /// call and then blocks until it runs, and a main thread blocked that way stops pumping.
        /// Shows is the version to call from the test thread.
        /// </summary>
        private bool Shows(string text) => _app.OnMain(() => Shown(text));

        /// <summary>
        /// All texts must be on screen in the same read, within WaitFor's default 15 s. On failure
        /// the message checks each text again and lists only the missing ones, so it reflects the
        /// screen after the timeout.
        /// </summary>
        private void WaitShown(params string[] texts) => Assert.True(_app.WaitFor(() => texts.All(Shown)), "not shown: " + string.Join(", ", texts.Where(t => !Shows(t))));

        /// <summary>Taps the picker showing one text and chooses another in the list it opens.</summary>
        private void Pick(string shown, string choice)
        {
            // Tapping the shown text opens the picker; the first wait makes sure a page whose type
            // name starts with "Picker" is current and already lists the choice, so the second tap
            // lands on the list entry.
            Tap(shown);
            Assert.True(_app.WaitFor(() => _app.Phone.Find(choice) != null && _app.Phone.CurrentPage.GetType().Name.StartsWith("Picker")));
            Tap(choice);
            // Waits for the picker page to close, so the next step reads the filters after the
            // choice was applied.
            Assert.True(_app.WaitFor(() => !_app.Phone.CurrentPage.GetType().Name.StartsWith("Picker")));
        }

        /// <summary>The day a date picker shows once its days have loaded: the first that still has sessions, unless another was chosen.</summary>
        private ViewModels.List.DatePickerItemViewModel ShownDay(SimpleFiltersViewModel filters, bool top = false)
        {
            // `?.IsCompleted == true` treats a task that does not exist yet as unfinished, so the
            // day is only read once the filters have loaded their days.
            Assert.True(_app.WaitFor(() => filters.InitializationTask?.IsCompleted == true));
            return _app.OnMain(() => (top ? filters.TopMovieDates : filters.Dates).SelectedDate);
        }

        /// <summary>Picks the day the picker lists after the one it shows, and returns it.</summary>
        private DateTime PickNextDay(CommonDateFiltersViewModel dates)
        {
            // The shown day and the next one are read in one main-thread call, so both come from
            // the same list. OfType skips entries that are not day items, and First throws when no
            // later day is listed. Example: the list shows days 3 to 7 and day 4 is selected, so
            // day 5 is picked.
            var (shown, next) = _app.OnMain(() => (dates.SelectedDate, dates.DateItems.OfType<ViewModels.List.DatePickerItemViewModel>().First(d => d.Date > dates.SelectedDate.Date)));
            Pick(shown.ToString(), next.Text);
            return next.Date;
        }

        /// <summary>Picks a location from whichever one the filters show.</summary>
        private void PickLocation(SimpleFiltersViewModel filters, string choice)
        {
            // When the wanted location already shows, no picker is opened; the finally blocks rely
            // on this to set the location back whatever state a test left.
            var shown = _app.OnMain(() => filters.SelectedLocation.Text);
            if (shown != choice)
                Pick(shown, choice);
        }

        private JsonNode StandIn(string pathAndQuery, string body = null)
        {
            var url = ElviniaApi.ElviniaApiServer.AddressOf(_app.Server) + pathAndQuery;
            // A body turns the request into a JSON POST; without one it is a GET. Both are awaited
            // synchronously with .Result.
            var response = body == null ? Http.GetAsync(url).Result : Http.PostAsync(url, new StringContent(body, System.Text.Encoding.UTF8, "application/json")).Result;
            // The body is parsed whatever the status code, so a non-JSON error body fails here as
            // a parse exception.
            return JsonNode.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Formats a date the way the query strings expect. Null gives null, which interpolates as
        /// an empty value, e.g. "date=".
        /// </summary>
        private static string Day(DateTime? date) => date?.ToString("yyyy-MM-dd");

        /// <summary>
        /// Ordinal sorting makes the comparison independent of culture and of the order in which
        /// the app or the server lists titles.
        /// </summary>
        private static List<string> Sorted(IEnumerable<string> titles) => titles.OrderBy(t => t, StringComparer.Ordinal).ToList();

        /// <summary>
        /// An element either carries its movie under "master" or is the movie itself; the JsonNode
        /// indexer yields null for a missing property, so `??` falls back to the element.
        /// </summary>
        private static List<string> TitlesOf(JsonNode movies) => Sorted(movies.AsArray().Select(m => (m["master"] ?? m)["titleCalculated"].ToString()));

        private List<Intent> Started(int from)
        {
            // The device records starts from the main thread while tests read from theirs, so both
            // reads lock the same list. The result is a copy from index `from` on. Example: 3
            // starts before a tap and 4 after, so Started(3) holds just the new one.
            lock (AndroidDevice.StartedActivities)
                return AndroidDevice.StartedActivities.Skip(from).ToList();
        }

        private int StartedCount()
        {
            lock (AndroidDevice.StartedActivities)
                return AndroidDevice.StartedActivities.Count;
        }

        /// <summary>
        /// A share goes out as a chooser whose ExtraIntent holds the real send intent; the shared
        /// message is that inner intent's ExtraText.
        /// </summary>
        private static string Shared(Intent chooser) => ((Intent)chooser.GetParcelableExtra(Intent.ExtraIntent)).GetStringExtra(Intent.ExtraText);

        [Fact]
        public void MoviesTab_ListsTheStandInsMovies_ForTheLocationDateAndMonthChosen()
        {
            // Reset puts the app on the first screen; the month and day read next are what the
            // finally block restores.
            _app.Reset();
            var movies = Model<MoviesViewModel>();
            var filters = movies.Filters;
            var month = _app.OnMain(() => filters.SelectedMovieMonth);
            var start = ShownDay(filters);

            // Index 0 is Top movies, 1 Now playing and 2 Coming soon. The model's titles are
            // compared first, then the screen has to show every expected title as well.
            void AssertTab(int index, string query)
            {
                var expected = TitlesOf(StandIn(query));
                Assert.True(_app.WaitFor(() => Sorted(movies.TabItems[index].Items.Select(i => i.Model.Title)).SequenceEqual(expected)), query);
                WaitShown(expected.ToArray());
            }

            try
            {
                Tap("Top movies");
                // Top movies keeps its own date list, so its day comes from TopMovieDates rather
                // than Dates.
                AssertTab(0, $"api/v2/movies/top?date={Day(ShownDay(filters, true).Date)}");
                Tap("Now playing");
                AssertTab(1, $"api/v2/movies?date={Day(start.Date)}");

                // After picking Southport the test expects the app's query to carry location=2.
                Pick("All locations", "Southport");
                var next = PickNextDay(filters.Dates);
                AssertTab(1, $"api/v2/movies?location=2&date={Day(next)}");
                Assert.DoesNotContain("Opera Night: La Traviata", movies.TabItems[1].Items.Select(i => i.Model.Title));

                // A day picked on Top movies is Now playing's day too.
                var opening = DateTime.Today.AddDays(_app.State.Seed.Movies.First(m => m.Id == "m09").OpeningDay);
                Tap("Top movies");
                // The day entry is picked by its day-of-month text, and OpeningDay is the seed
                // movie's offset from today. Example: an offset of 3 from the 10th picks "13".
                Pick(_app.OnMain(() => filters.TopMovieDates.SelectedDate.ToString()), opening.Day.ToString());
                AssertTab(0, $"api/v2/movies/top?location=2&date={Day(opening)}");
                Tap("Now playing");
                AssertTab(1, $"api/v2/movies?location=2&date={Day(opening)}");

                Tap("Coming soon");
                AssertTab(2, $"api/v1/movies/coming-soon?date={Day(DateTime.Today)}");
                // Only month entries that carry a Date are considered, and the last of them is
                // chosen.
                var nextMonth = _app.OnMain(() => filters.MovieMonthItems.OfType<Elvinia.Tickets.ViewModels.Common.MonthPickerItemViewModel>().Last(m => m.Date != null));
                Pick(_app.OnMain(() => filters.SelectedMovieMonth.ToString()), nextMonth.Text);
                AssertTab(2, $"api/v1/movies/coming-soon?date={Day(nextMonth.Date)}");
            }
            finally
            {
                // Restores what this test changed: the month directly on the model, then the Now
                // playing day through its picker if it moved, then the location.
                _app.Reset();
                _app.OnMain(() => filters.SelectedMovieMonth = month);
                Tap("Now playing");
                if (_app.OnMain(() => filters.Dates.SelectedDate.Date) != start.Date)
                    Pick(_app.OnMain(() => filters.Dates.SelectedDate.ToString()), start.Text);
                PickLocation(filters, "All locations");
            }
        }

        [Theory]
        [InlineData("demo@tickets.example", "Demo1234", "9001 0000 1234 5678")]
        [InlineData("plain@tickets.example", "Plain1234", null)]
        public void BonusCardButton_ShowsOnlyWithAnActiveCard_AndOpensTheCard(string email, string password, string cardNumber)
        {
            _app.Reset();
            _app.SignIn(email, password);
            var accountService = BaseTools.Core.DI.ServiceFactory.Instance.Resolve<Elvinia.Tickets.Services.IAccountService>();
            // OnMain returns the service's task, and .Result waits for it on the test thread while
            // the main thread keeps pumping its continuations.
            Assert.Equal(cardNumber != null, _app.OnMain(() => accountService.GetIsBonusCardActive()).Result);
            // The Movies model picks up the card state on its own; the test waits for that before
            // checking whether the button shows.
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage.BindingContext is MoviesViewModel m && m.IsBonusCardActive == (cardNumber != null)));
            // The button is found by the text its icon is read as.
            Assert.Equal(cardNumber != null, Shows("bonuscard"));
            if (cardNumber == null)
                return;

            Tap("bonuscard");
            WaitShown(cardNumber, "Dana Demo");
            // Back from the card page must land on Movies again.
            _app.OnMain(() => _app.Phone.Back());
            Assert.True(_app.OnMain(() => _app.Phone.CurrentPage.BindingContext is MoviesViewModel));
        }

        /// <summary>Opens a movie the Now playing tab lists (all locations, today) and waits for its details.</summary>
        private MovieDetailsViewModel OpenMovie(Func<string, bool> which = null)
        {
            Tap("Now playing");
            var movies = Model<MoviesViewModel>();
            // A null `which` accepts any title. The wait covers the tab still loading; the title
            // of the first match is then tapped.
            Assert.True(_app.WaitFor(() => movies.TabItems[1].Items.Any(i => which?.Invoke(i.Model.Title) ?? true)));
            Tap(_app.OnMain(() => movies.TabItems[1].Items.First(i => which?.Invoke(i.Model.Title) ?? true).Model.Title));
            // HasData marks the details as loaded; until then the fields the tests read may be
            // empty.
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage.BindingContext is MovieDetailsViewModel d && d.HasData));
            return Model<MovieDetailsViewModel>();
        }

        /// <summary>
        /// The time part after the name is 17 characters (a space plus "yyyy-MM-dd HH:mm"), which
        /// lets a later step cut it off. Each value is formatted in its own offset, with no
        /// conversion to UTC.
        /// </summary>
        private static string SessionKey(string cinema, DateTimeOffset time) => cinema + " " + time.ToString("yyyy-MM-dd HH:mm");

        /// <summary>
        /// Only CinemaSessionItemViewModel entries are flattened; any other kind of row in
        /// CinemaSessions is skipped.
        /// </summary>
        private List<string> ShownSessions(MovieDetailsViewModel details) => Sorted(((MovieSessionsViewModel)details.Sessions).CinemaSessions
            .OfType<CinemaSessionItemViewModel>().SelectMany(c => c.Sessions.Select(s => SessionKey(c.Name, s.Model.ShowTime))));

        /// <summary>
        /// The server answers with days, each holding sessions with a cinema name and a showtime;
        /// these are flattened into the same keys as ShownSessions.
        /// </summary>
        private List<string> StandInSessions(string query) => Sorted(StandIn(query).AsArray()
            .SelectMany(d => d["sessions"].AsArray()).Select(s => SessionKey(s["cinemaName"].ToString(), DateTimeOffset.Parse(s["showtime"].ToString()))));

        [Fact]
        public void MovieDetails_ShowTheMovieAndItsShowTimes_ByDateAndLocation()
        {
            _app.Reset();
            var details = OpenMovie();
            // The movie is fetched by the id the details model holds, while the sessions path uses
            // its corporateFilmId.
            var movie = StandIn("api/v1/movies/" + _app.OnMain(() => details.MovieId));
            var path = $"api/v2/movies/{movie["corporateFilmId"]}/sessions";
            WaitShown(movie["titleCalculated"].ToString());
            Tap("Movie details");
            // Actors are joined with ", " because that is how the screen is expected to show them.
            WaitShown(movie["descriptionCalculated"].ToString(), string.Join(", ", movie["actors"].AsArray()), movie["ratingDescription"].ToString());

            Tap("Show times");
            var expected = StandInSessions($"{path}?date={Day(ShownDay(details.Filters).Date)}");
            Assert.True(_app.WaitFor(() => ShownSessions(details).SequenceEqual(expected)));
            var next = PickNextDay(details.Filters.Dates);
            expected = StandInSessions($"{path}?date={Day(next)}");
            Assert.True(_app.WaitFor(() => ShownSessions(details).SequenceEqual(expected)));
            Pick("All locations", "Southport");
            expected = StandInSessions($"{path}?location=2&date={Day(next)}");
            // Checked non-empty so that the comparison below cannot pass on two empty lists.
            Assert.NotEmpty(expected);
            Assert.True(_app.WaitFor(() => ShownSessions(details).SequenceEqual(expected)));
            // Cutting the 17-character time off each key leaves the cinema names, each of which
            // has to be on screen.
            WaitShown(expected.Select(k => k.Substring(0, k.Length - 17)).Distinct().ToArray());

            // A coming-soon movie opens on its first show day, with that day's sessions.
            _app.Reset();
            Tap("Coming soon");
            var starlight = _app.State.Seed.Movies.First(m => m.Id == "m09");
            Tap(starlight.Title);
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage.BindingContext is MovieDetailsViewModel d && d.HasData));
            details = Model<MovieDetailsViewModel>();
            // The first show day is today plus the seed's opening offset; the wait also requires
            // the date filter to have moved to that day.
            var first = DateTime.Today.AddDays(starlight.OpeningDay);
            expected = StandInSessions($"api/v2/movies/{starlight.CorporateFilmId}/sessions?date={Day(first)}");
            Assert.NotEmpty(expected);
            Assert.True(_app.WaitFor(() => details.Filters.Dates.SelectedDate?.Date == first && ShownSessions(details).SequenceEqual(expected)));
        }

        [Fact]
        public void MovieDetails_TrailerPlays_GalleryOpensTheViewer_AndSharesReachTheDevice()
        {
            _app.Reset();
            var lighthouse = _app.State.Seed.Movies.First(m => m.Id == "m01");
            var details = OpenMovie(t => t == lighthouse.Title);
            var movie = StandIn("api/v1/movies/m01");

            // On the details page the movie's title is expected to start the video player rather
            // than to navigate.
            Tap(lighthouse.Title);
            Assert.True(_app.WaitFor(() => Example.Phone.TopActivity is Activities.VideoPlayerActivity));
            // The player's intent data must be the first trailer's video URL from the server.
            Assert.Equal(movie["trailers"][0]["videoUrl"].ToString(), Example.Phone.TopActivity.Intent.Data.ToString());
            _app.OnMain(() => _app.Phone.Back());
            Assert.True(_app.WaitFor(() => Example.Phone.TopActivity is MainActivity));

            var gallery = movie["gallery"].AsArray().Select(u => u.ToString()).ToArray();
            Assert.True(_app.OnMain(() => _app.Phone.Swipe()));
            Tap("m01-1.png");
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is Views.ImageViewerPage));
            // The viewer's items must match the gallery in the server's order, so this list is not
            // sorted.
            Assert.Equal(gallery, Model<ImageViewerViewModel>().Items);
            Assert.True(_app.OnMain(() => _app.Phone.Swipe()));
            WaitShown("m01-2.png");
            Tap("close");
            // Closing the viewer must bring back the same details page object.
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage == details.CurrentPage));

            // Starts are counted before sharing so only the intents this test causes are read.
            var before = StartedCount();
            Tap("share");
            Assert.True(_app.WaitFor(() => Started(before).Count == 1));
            var link = Shared(Started(before)[0]);
            Assert.Equal(ElviniaApi.ElviniaApiServer.AddressOf(_app.Server) + "trailer/HO00000101/t101", link);
            // The shared link must be one the server answers.
            Assert.True(Http.GetAsync(link).Result.IsSuccessStatusCode);

            var cinema = _app.OnMain(() => ((MovieSessionsViewModel)details.Sessions).CinemaSessions.OfType<CinemaSessionItemViewModel>().First());
            // Several elements read "share"; the one bound to the first cinema row is the cinema's
            // own share button.
            _app.OnMain(() => _app.Phone.Tap(_app.Phone.Elements().First(e => Example.Phone.TextOf(e) == "share" && e.BindingContext == cinema)));
            Assert.True(_app.WaitFor(() => Started(before).Count == 2));
            var message = Shared(Started(before)[1]);
            // The message opens with the title and the cinema name, each on its own line.
            Assert.StartsWith(lighthouse.Title + Environment.NewLine + cinema.Name + Environment.NewLine, message);
            Assert.Contains($"deeplinks/movie/m01?cinemaId={cinema.CinemaId}", message);
        }

        [Fact]
        public void MovieDetails_WatchlistToggle_ChangesTheStandInsWatchlist()
        {
            _app.Reset();
            _app.SignIn();
            var details = OpenMovie();
            // This is the server's own user record, so the test sees changes as soon as the server
            // applies them.
            var user = _app.State.FindUser("demo@tickets.example");
            var id = _app.OnMain(() => details.MovieId);
            bool Listed()
            {
                // Read under the same lock object every test uses for server state, so it does not
                // interleave with anything else that locks it.
                lock (_app.State)
                    return user.Watchlist.Any(w => !w.IsEvent && w.ItemId == id);
            }

            // Works from either starting state; two toggles leave the watchlist as it was.
            var was = Listed();
            WaitShown(was ? "watchlist_active" : "watchlist_normal");
            Tap("watchlist");
            Assert.True(_app.WaitFor(() => Listed() != was));
            WaitShown(was ? "watchlist_normal" : "watchlist_active");
            Tap("watchlist");
            Assert.True(_app.WaitFor(() => Listed() == was));
        }

        [Fact]
        public void CinemasTab_ListsCinemasWithTheirMovies_AndTheStarTogglesAFavourite()
        {
            _app.Reset();
            _app.SignIn();
            Tap("cinemas");
            var cinemas = Model<CinemasViewModel>();
            // Each cinema becomes "name: titles", with the titles sorted, so it can be compared to
            // the app's rows built the same way.
            var expected = Sorted(StandIn($"api/v1/cinemas/with-movies?date={Day(ShownDay(cinemas.Filters).Date)}").AsArray()
                .Select(c => c["cinema"]["name"] + ": " + string.Join(", ", TitlesOf(c["movies"]))));
            Assert.True(_app.WaitFor(() => Sorted(cinemas.Items.Select(i => i.Name + ": " + string.Join(", ", Sorted(i.Model.Movies.Select(m => m.Title))))).SequenceEqual(expected)));
            // The screen is expected to show each cinema name upper-cased and each of its movies
            // in brackets.
            WaitShown(_app.OnMain(() => cinemas.Items.SelectMany(i => i.Model.Movies.Select(m => "[" + m.Title + "]").Prepend(i.Name.ToUpperInvariant())).ToArray()));

            var user = _app.State.FindUser("demo@tickets.example");
            var mall = _app.OnMain(() => cinemas.Items.First(i => i.Model.Cinema.Id == "102"));
            bool Favourite()
            {
                lock (_app.State)
                    return user.FavoriteCinemas.Contains("102");
            }

            // Cinema 102 is expected not to be a favourite at the start; the two taps below leave
            // it that way.
            Assert.False(Favourite());
            // Looked up on each call rather than kept: the star bound to this cinema's
            // FavoriteStatus whose text starts with "star".
            Element Star() => _app.Phone.Elements().First(e => e.BindingContext == mall.FavoriteStatus && Example.Phone.TextOf(e)?.StartsWith("star") == true);
            Assert.Equal("star_normal", _app.OnMain(() => Example.Phone.TextOf(Star())));
            _app.OnMain(() => _app.Phone.Tap(Star()));
            // Both the server and the icon have to change before the second tap, so the two taps
            // cannot overlap.
            Assert.True(_app.WaitFor(() => Favourite() && Example.Phone.TextOf(Star()) == "star_active"));
            _app.OnMain(() => _app.Phone.Tap(Star()));
            Assert.True(_app.WaitFor(() => !Favourite() && Example.Phone.TextOf(Star()) == "star_normal"));
        }

        [Fact]
        public void CinemaDetails_ShowTheCinemaAndItsSessionsByDay_OpenThePriceListAndShare()
        {
            _app.Reset();
            Tap("cinemas");
            // Read().Contains needs a whole line to equal the name, unlike Shown's substring test.
            Assert.True(_app.WaitFor(() => _app.Phone.Read().Contains("ELVINIA SOUTHPORT RIVERSIDE")));
            Tap("ELVINIA SOUTHPORT RIVERSIDE");
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage.BindingContext is ViewModels.CinemaDetails.CinemaDetailsViewModel));
            var details = Model<ViewModels.CinemaDetails.CinemaDetailsViewModel>();
            var cinema = StandIn("api/v1/cinemas/1103");
            WaitShown("River Walk 21, Southport", cinema["phoneNumber"].ToString(), cinema["workingHours"].ToString(), cinema["publicTransport"].ToString(),
                cinema["arrivalInfo"].ToString(), cinema["parkingInfo"].ToString(), cinema["description"].ToString());
            var pin = _app.OnMain(() => details.CinemaLocation);
            // The map pin's label and coordinates must match the server's name and geo values.
            Assert.Equal(("Elvinia Southport Riverside", (double)cinema["geo"]["latitude"], (double)cinema["geo"]["longitude"]), (pin.Label, pin.Position.Latitude, pin.Position.Longitude));
            // SingleOrDefault throws when the map holds more than one pin; the exception reaches
            // the test through OnMain.
            Assert.True(_app.WaitFor(() => _app.Phone.Elements().OfType<Views.Controls.MapView>().FirstOrDefault()?.Pins.SingleOrDefault() == pin));

            // This local function hides the Shown method; it reads the model directly because it
            // is only called inside WaitFor, on the main thread.
            List<string> Shown() => Sorted(details.Sessions.MovieSessions.OfType<MovieSessionItemViewModel>().SelectMany(m => m.Sessions.Select(s => SessionKey(m.MovieTitle, s.Model.ShowTime))));
            List<string> Expected(DateTime? date) => Sorted(StandIn($"api/v1/cinemas/1103/movies?date={Day(date)}").AsArray()
                .SelectMany(m => m["sessions"].AsArray().Select(s => SessionKey(m["titleCalculated"].ToString(), DateTimeOffset.Parse(s["showtime"].ToString())))));
            var first = Expected(ShownDay(details.Filters).Date);
            Assert.True(_app.WaitFor(() => Shown().SequenceEqual(first)));
            // The next day is picked first, and then the expected list is fetched for it.
            var next = Expected(PickNextDay(details.Filters.Dates));
            Assert.True(_app.WaitFor(() => Shown().SequenceEqual(next)));
            WaitShown(_app.OnMain(() => details.Sessions.MovieSessions.OfType<MovieSessionItemViewModel>().Select(m => m.MovieTitle).ToArray()));

            var before = StartedCount();
            Tap("Price list");
            Assert.True(_app.WaitFor(() => Started(before).Count == 1));
            Assert.Equal((Intent.ActionView, "https://www.cinema-hr.example/center/city-center-one-split/#pricing"), (Started(before)[0].Action, Started(before)[0].Data.ToString()));

            // The directions button opens the maps app at the cinema's address.
            var mapsApp = new Android.Content.PM.ResolveInfo(Intent.ActionView, "geo");
            AndroidDevice.InstalledActivities.Add(mapsApp);
            try
            {
                Tap("directions_white");
                Assert.True(_app.WaitFor(() => Started(before).Count == 2));
                // Unescaping the data gives the geo URI with the address and the cinema name as
                // its query.
                Assert.Equal("geo:0,0?q=River Walk 21, Southport,Elvinia Southport Riverside", Uri.UnescapeDataString(Started(before)[1].Data.ToString()));
            }
            finally
            {
                AndroidDevice.InstalledActivities.Remove(mapsApp);
            }

            var movie = _app.OnMain(() => details.Sessions.MovieSessions.OfType<MovieSessionItemViewModel>().First());
            // The share button of the first movie row is picked by its binding context, as other
            // rows carry "share" too.
            _app.OnMain(() => _app.Phone.Tap(_app.Phone.Elements().First(e => Example.Phone.TextOf(e) == "share" && e.BindingContext == movie)));
            Assert.True(_app.WaitFor(() => Started(before).Count == 3));
            var message = Shared(Started(before)[2]);
            Assert.StartsWith(movie.MovieTitle + Environment.NewLine + "Elvinia Southport Riverside" + Environment.NewLine, message);
            Assert.Contains($"deeplinks/movie/{movie.Model.Id}?cinemaId=1103", message);
        }

        [Fact]
        public void EventsTab_ListsEventsByMonth_AndAnEventShowsItsMoviesSessionsWatchlistAndShare()
        {
            _app.Reset();
            _app.SignIn();
            Tap("events");
            var events = Model<EventsViewModel>();
            var all = Sorted(StandIn("api/v1/events").AsArray().Select(e => e["title"].ToString()));
            Assert.True(_app.WaitFor(() => Sorted(events.Items.Select(i => i.EventTitle)).SequenceEqual(all)));
            // Event titles are expected on screen upper-cased.
            WaitShown(all.Select(t => t.ToUpperInvariant()).ToArray());
            // The first month entry that carries a Date is picked, and the month shown before is
            // kept for the finally block.
            var month = _app.OnMain(() => events.Filters.EventMonthItems.OfType<ViewModels.Common.MonthPickerItemViewModel>().First(m => m.Date != null));
            var shownMonth = _app.OnMain(() => events.Filters.SelectedEventMonth);
            try
            {
                Pick(shownMonth.ToString(), month.Text);
                var inMonth = Sorted(StandIn($"api/v1/events?date={Day(month.Date)}").AsArray().Select(e => e["title"].ToString()));
                Assert.True(_app.WaitFor(() => Sorted(events.Items.Select(i => i.EventTitle)).SequenceEqual(inMonth)));
            }
            finally
            {
                // Set back directly on the model, without the picker.
                _app.OnMain(() => events.Filters.SelectedEventMonth = shownMonth);
            }

            var opera = _app.State.Seed.Events.First(e => e.Id == "e1");
            Tap(opera.Title.ToUpperInvariant());
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage.BindingContext is EventDetailsViewModel d && d.Data != null));
            var details = Model<EventDetailsViewModel>();
            var movies = TitlesOf(StandIn("api/v2/events/e1/movies"));
            // The event page must show its title, its long description and every movie title from
            // the server.
            WaitShown(movies.Prepend(opera.LongDescription).Prepend(opera.Title).ToArray());

            var user = _app.State.FindUser("demo@tickets.example");
            bool Listed()
            {
                lock (_app.State)
                    return user.Watchlist.Any(w => w.IsEvent && w.ItemId == "e1");
            }
            // As with movies, the toggle works from either start and two taps restore it.
            var was = Listed();
            Tap("watchlist");
            Assert.True(_app.WaitFor(() => Listed() != was));
            Tap("watchlist");
            Assert.True(_app.WaitFor(() => Listed() == was));

            var before = StartedCount();
            Tap("share");
            Assert.True(_app.WaitFor(() => Started(before).Count == 1));
            var message = Shared(Started(before)[0]);
            Assert.StartsWith(opera.Title + Environment.NewLine, message);
            Assert.Contains("deeplinks/event/e1", message);

            // Titles are sorted, so the first title in ordinal order is opened; IsEventMode marks
            // the details as opened from an event.
            Tap(movies[0]);
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage.BindingContext is MovieDetailsViewModel m && m.IsEventMode));
            var sessions = Model<MovieDetailsViewModel>().Sessions;
            // The movie id comes from the seed by title and is used for the event sessions path.
            var movieId = _app.State.Seed.Movies.First(m => m.Title == movies[0]).Id;
            // One key per cinema and day: the cinema name and the date as yyyy-MM-dd.
            var expected = Sorted(StandIn($"api/v2/events/e1/movies/{movieId}/sessions").AsArray()
                .SelectMany(c => c["sessions"].AsArray().Select(d => c["name"] + " " + Day(DateTimeOffset.Parse(d["date"].ToString()).Date))));
            Assert.True(_app.WaitFor(() => ((EventSessionsViewModel)sessions).CinemaSessions.Count > 0));
            var shown = _app.OnMain(() =>
            {
                // Cinemas with HasMoreDays list only some days until ShowMoreDaysCommand runs, so
                // each is expanded before the days are compared.
                var cinemas = ((EventSessionsViewModel)sessions).CinemaSessions.OfType<CinemaEventSessionsGroupedByDay>().ToList();
                foreach (var more in cinemas.Where(c => c.HasMoreDays))
                    more.ShowMoreDaysCommand.Execute(null);
                return Sorted(cinemas.SelectMany(c => c.Days.Select(d => c.Name + " " + Day(d.Date))));
            });
            Assert.Equal(expected, shown);

            // A day shows that day's sessions; back returns to the days rather than leaving the page.
            var byDay = (EventSessionsViewModel)sessions;
            // The last day of the first cinema is the one opened.
            var day = _app.OnMain(() => byDay.CinemaSessions.OfType<CinemaEventSessionsGroupedByDay>().First().Days.Last());
            // The day's element is the one bound to it that has text.
            _app.OnMain(() => _app.Phone.Tap(_app.Phone.Elements().First(e => e.BindingContext == day && Example.Phone.TextOf(e) != null)));
            Assert.True(_app.WaitFor(() => byDay.IsGroupedByDaySessionsMode && byDay.CinemaSessions.OfType<CinemaSessionItemViewModel>()
                .SelectMany(c => c.Sessions).All(x => x.Date.Date == day.Date) && byDay.CinemaSessions.Count > 0));
            _app.OnMain(() => _app.Phone.Back());
            // Cutting the 11-character date (a space plus yyyy-MM-dd) off each key gives the
            // cinemas; the day view must list that many again after Back.
            Assert.True(_app.WaitFor(() => byDay.IsAllDayMode && byDay.CinemaSessions.OfType<CinemaEventSessionsGroupedByDay>().Count() == expected.Select(e => e.Substring(0, e.Length - 11)).Distinct().Count()));
            // The same sessions object shows that Back stayed on the page.
            Assert.Same(sessions, Model<MovieDetailsViewModel>().Sessions);
        }

        [Fact]
        public void Search_TermAndFilters_FindTheStandInsMatches_AndTheFiltersAreRemembered()
        {
            _app.Reset();
            // Saved search preferences outlive the page, so the finally block clears them.
            var settings = BaseTools.Core.DI.ServiceFactory.Instance.Resolve<Elvinia.Tickets.Data.Services.IUserSettingsService>();
            try
            {
                Tap("search");
                var search = Model<ViewModels.Search.SearchViewModel>();
                // Types into the field labelled "Search movies"; the returned bool tells whether
                // that field was found.
                Assert.True(_app.OnMain(() => _app.Phone.Type("Search movies", "o")));
                var tomorrow = Day(DateTime.Today.AddDays(1));
                var expected = TitlesOf(StandIn("api/v1/movies/search/advanced", "{\"title\":\"o\"}"));
                Assert.True(_app.WaitFor(() => Sorted(search.Items.Select(i => i.Title)).SequenceEqual(expected)));

                Tap("filter");
                Tap("Technology");
                Tap("IMAX Laser");
                Tap("close");
                Tap("Version");
                Tap("Subtitled");
                Tap("close");
                Pick("All locations", "Northbridge");
                Pick("Any date", "Tomorrow");
                WaitShown("Northbridge", "Tomorrow", "IMAX", "SUB");
                Tap("APPLY");
                // Expected for Northbridge as location=1 and tomorrow, with the chosen technology
                // and version in the body.
                expected = TitlesOf(StandIn($"api/v1/movies/search/advanced?location=1&date={tomorrow}", "{\"title\":\"o\",\"technology\":[\"IMAX\"],\"version\":[\"SUB\"]}"));
                // Non-empty, so matching lists mean the filters actually matched something.
                Assert.NotEmpty(expected);
                Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage.BindingContext == search && Sorted(search.Items.Select(i => i.Title)).SequenceEqual(expected)));
                WaitShown(expected.ToArray());

                // The app builds its tabs anew (as after a change of language): the new search page
                // starts from the saved filters.
                _app.OnMain(() => ((App)Application.Current).ReloadMainTabbedPage());
                Tap("search");
                var again = Model<ViewModels.Search.SearchViewModel>();
                Assert.NotSame(search, again);
                var chosen = _app.OnMain(() => again.AdvancedSearchFilters.ChosenParameters);
                Assert.Equal(("1", tomorrow, "IMAX", "SUB"), (chosen.Location.Id, Day(chosen.Date), chosen.Technologies.Single().Name, chosen.Versions.Single().Name));
                // Only the filters come back, not the term, so the expected search has an empty
                // title.
                expected = TitlesOf(StandIn($"api/v1/movies/search/advanced?location=1&date={tomorrow}", "{\"title\":\"\",\"technology\":[\"IMAX\"],\"version\":[\"SUB\"]}"));
                Assert.True(_app.WaitFor(() => Sorted(again.Items.Select(i => i.Title)).SequenceEqual(expected)));
            }
            finally
            {
                // Clearing the preferences keeps later tests from starting with these filters.
                _app.OnMainAsync(() => settings.SaveSearchPreferences(null));
                _app.Reset();
            }
        }

        [Theory]
        [InlineData(Data.Services.SimulationMode.SimulateNoInternetAccess, "Common_NoInternetConnection")]
        [InlineData(Data.Services.SimulationMode.SimulateExceptionWhileExecuting, "Common_UnknownErrorMessage")]
        [InlineData(Data.Services.SimulationMode.SimulateEmptyData, "Movies_NoMovies")]
        public void DataSimulatorModes_ShowTheErrorOrEmptyView_AndTheListReloadsOnceDataComes(Data.Services.SimulationMode mode, string messageKey)
        {
            _app.Reset();
            Tap("Now playing");
            var tab = Model<MoviesViewModel>().TabItems[1];
            var simulator = BaseTools.Core.DI.ServiceFactory.Instance.Resolve<ViewModels.Common.DataSimulatorViewModel>();
            // The empty-data view has no Try again button; the error views do.
            var isError = mode != Data.Services.SimulationMode.SimulateEmptyData;
            try
            {
                // Modes are set by their index in AvailableModes.
                _app.OnMain(() => simulator.SelectedModeIndex = simulator.AvailableModes.IndexOf(mode));
                // Moving to Northbridge makes the list load again, this time through the
                // simulator.
                PickLocation(tab.Owner.Filters, "Northbridge");
                // The message is looked up by its resource key, so it matches the app's language.
                WaitShown(Resources.StringResources.ResourceManager.GetString(messageKey));
                Assert.Equal(isError, Shows("Try again"));
                Assert.Empty(_app.OnMain(() => tab.Items));

                _app.OnMain(() => simulator.SelectedModeIndex = simulator.AvailableModes.IndexOf(Data.Services.SimulationMode.SimulatorDisabled));
                // An error view reloads through Try again; the empty view has no such button, so
                // its refresh command is run directly.
                if (isError)
                    Tap("Try again");
                else
                    _app.OnMain(() => tab.RefreshCommand.Execute(null));
                // A null selected date gives an empty date value in the query.
                var expected = TitlesOf(StandIn($"api/v2/movies?location=1&date={Day(_app.OnMain(() => tab.Owner.Filters.Dates.SelectedDate?.Date))}"));
                Assert.True(_app.WaitFor(() => Sorted(tab.Items.Select(i => i.Model.Title)).SequenceEqual(expected)));
                WaitShown(expected.ToArray());
            }
            finally
            {
                // The simulator is turned off even when the test fails, or every later load would
                // keep failing.
                _app.OnMain(() => simulator.SelectedModeIndex = simulator.AvailableModes.IndexOf(Data.Services.SimulationMode.SimulatorDisabled));
                _app.Reset();
                PickLocation(tab.Owner.Filters, "All locations");
            }
        }

        [Fact]
        public void StoppedServer_ShowsTheErrorView_AndTryAgainReloadsOnceItAnswers()
        {
            _app.Reset();
            Tap("Now playing");
            var tab = Model<MoviesViewModel>().TabItems[1];
            try
            {
                // WhileServerStopped may first sleep until 16 s after launch, and it restarts the
                // server at the same port when the step ends.
                _app.WhileServerStopped(() =>
                {
                    // The location change starts a load while nothing answers.
                    PickLocation(tab.Owner.Filters, "Northbridge");
                    WaitShown(Resources.StringResources.Common_NoInternetConnection, "Try again");
                    Assert.Empty(_app.OnMain(() => tab.Items));
                });

                // Here the server is running again, so Try again can load the list.
                Tap("Try again");
                var expected = TitlesOf(StandIn($"api/v2/movies?location=1&date={Day(_app.OnMain(() => tab.Owner.Filters.Dates.SelectedDate?.Date))}"));
                WaitShown(expected.ToArray());
            }
            finally
            {
                _app.Reset();
                PickLocation(tab.Owner.Filters, "All locations");
            }
        }

        [Fact]
        public void ShowTimes_ListTheCinemaTheMovieWasOpenedFrom_ThenFavourites_ThenTheRestByName()
        {
            _app.Reset();
            _app.SignIn();
            Tap("cinemas");
            var cinemas = Model<CinemasViewModel>();
            Assert.True(_app.WaitFor(() => cinemas.Items.Count > 0));
            // The demo user's favourite cinemas are copied so they do not change while the pair
            // below is chosen.
            var favourites = _app.State.FindUser("demo@tickets.example").FavoriteCinemas.ToList();
            // A movie of a cinema that is not a favourite, playing in the most cinemas that day.
            var (cinemaId, movieId) = _app.OnMain(() => cinemas.Items.Where(c => !favourites.Contains(c.Model.Cinema.Id))
                .SelectMany(c => c.Model.Movies.Select(m => (c.Model.Cinema.Id, m.Id)))
                .OrderByDescending(p => cinemas.Items.Count(c => c.Model.Movies.Any(m => m.Id == p.Item2))).First());
            // The poster's command parameter carries the cinema the movie is opened from as
            // TopCinemaId.
            _app.OnMain(() => _app.Phone.Tap(_app.Phone.Elements().OfType<Views.ViewCells.PostponedImage>()
                .First(i => i.CommandParameter is Data.Models.Parameters.MovieDetailsParameters p && p.TopCinemaId == cinemaId && p.Movie.Id == movieId)));
            // Waits until one session row exists for each cinema that lists the movie.
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage.BindingContext is MovieDetailsViewModel d
                && ((MovieSessionsViewModel)d.Sessions).CinemaSessions.Count == cinemas.Items.Count(c => c.Model.Movies.Any(m => m.Id == movieId))));

            var sessions = (MovieSessionsViewModel)Model<MovieDetailsViewModel>().Sessions;
            var shown = _app.OnMain(() => sessions.CinemaSessions.OfType<CinemaSessionItemViewModel>()
                .Select(c => (c.CinemaId, c.Name)).ToList());
            Assert.Equal(cinemaId, shown[0].CinemaId);
            var rest = shown.Skip(1).ToList();
            // False sorts before true, so favourites come first, then the rest by ordinal name;
            // the order shown must already be this.
            Assert.Equal(rest.OrderBy(c => !favourites.Contains(c.CinemaId)).ThenBy(c => c.Name, StringComparer.Ordinal), rest);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FavouriteToggles_WhenTheServerCannotBeReached_KeepWhatTheStandInHas(bool movieWatchlist)
        {
            _app.Reset();
            _app.SignIn();
            var user = _app.State.FindUser("demo@tickets.example");
            Func<bool> listed;
            Func<Element> toggle;
            if (movieWatchlist)
            {
                var details = OpenMovie();
                var id = _app.OnMain(() => details.MovieId);
                // These closures read without a lock of their own; the reads below wrap them in
                // one.
                listed = () => user.Watchlist.Any(w => !w.IsEvent && w.ItemId == id);
                toggle = () => _app.Phone.Find("watchlist");
            }
            else
            {
                Tap("cinemas");
                var cinemas = Model<CinemasViewModel>();
                Assert.True(_app.WaitFor(() => cinemas.Items.Any(c => c.Model.Cinema.Id == "102")));
                var mall = _app.OnMain(() => cinemas.Items.First(c => c.Model.Cinema.Id == "102"));
                listed = () => user.FavoriteCinemas.Contains("102");
                // The star is looked up again on each call, as in the cinemas test.
                toggle = () => _app.Phone.Elements().First(e => e.BindingContext == mall.FavoriteStatus && Example.Phone.TextOf(e)?.StartsWith("star") == true);
            }

            var simulator = BaseTools.Core.DI.ServiceFactory.Instance.Resolve<ViewModels.Common.DataSimulatorViewModel>();
            var snackbar = BaseTools.Core.DI.ServiceFactory.Instance.Resolve<Services.DroidSnackbarService>();
            bool was;
            lock (_app.State)
                was = listed();
            var icon = _app.OnMain(() => Example.Phone.TextOf(toggle()));
            // Snackbar messages are counted first so that only those shown afterwards are checked.
            var messages = snackbar.ShownTexts.Count;
            try
            {
                _app.OnMain(() => simulator.SelectedModeIndex = simulator.AvailableModes.IndexOf(Data.Services.SimulationMode.SimulateNoInternetAccess));
                _app.OnMain(() => _app.Phone.Tap(toggle()));
                // The icon is expected to change on the tap and then go back once the request
                // fails.
                Assert.True(_app.WaitFor(() => Example.Phone.TextOf(toggle()) != icon));
                Assert.True(_app.WaitFor(() => Example.Phone.TextOf(toggle()) == icon));
            }
            finally
            {
                // Turned off in the finally block so later tests reach the server again.
                _app.OnMain(() => simulator.SelectedModeIndex = simulator.AvailableModes.IndexOf(Data.Services.SimulationMode.SimulatorDisabled));
            }
            lock (_app.State)
                Assert.Equal(was, listed());
            if (movieWatchlist)
                Assert.Equal(Resources.StringResources.Common_NoInternetConnection.ToUpper(), snackbar.ShownTexts.Skip(messages).Single());
        }
    }
}
