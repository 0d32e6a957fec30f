/*
 * Drives the running app through a shared fixture to check that web links, push notifications and
 * screen analytics reach the right page and backend state. Each test first calls _app.Reset, then
 * works through the Tap, OpenLink, LogIn and Notify helpers. These helpers run UI work on the main
 * thread through OnMain and poll with WaitFor until the expected page or value appears. Every
 * access to the backend data in _app.State is made under a lock on that object. The Collection
 * attribute puts these tests in one xUnit collection, so they do not run in parallel with each
 * other.
 */
using System;
using System.Linq;
using BaseTools.Core.DI;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.ViewModels.CinemaDetails;
using Elvinia.Tickets.Views;
using Elvinia.Tickets.Views.CinemaDetails;
using Elvinia.Tickets.Views.EventDetails;
using Elvinia.Tickets.Views.Login;
using Elvinia.Tickets.Views.MovieDetails;
using Plugin.PushNotification;
using Xamarin.Forms;
using Xunit;
using MenuItem = Elvinia.Tickets.Models.MenuItem;

namespace Elvinia.Tickets.Tests
{
    [Collection("App")]
    public class LinksAndPushTests
    {
        /// <summary>
        /// The demo account's email, used both to log in and to look the user up in _app.State.
        /// </summary>
        private const string Demo = "demo@tickets.example";

        private readonly AppFixture _app;

        public LinksAndPushTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// The push plugin's current manager; its Token is what the tests match against device
        /// registrations in the backend state.
        /// </summary>
        private static PushNotificationManager Push => CrossPushNotification.Current;

        /// <summary>
        /// Reads the current page on the main thread, so its BindingContext can be cast to the
        /// expected view model.
        /// </summary>
        private Page Top => _app.OnMain(() => _app.Phone.CurrentPage);

        /// <summary>
        /// Fails the test with the missing text in the message when Phone.Tap returns false.
        /// </summary>
        private void Tap(string text) => Assert.True(_app.OnMain(() => _app.Phone.Tap(text)), "nothing shows " + text);

        /// <summary>
        /// Another app opens the link while the app shows the Cinemas tab.
        /// </summary>
        private void OpenLink(string path, bool atStart = false)
        {
            // Switching to the Cinemas tab first means every link is opened over the same page.
            Tap("cinemas");
            Assert.True(_app.OnMain(() =>
            {
                // At the start, the link arrives before the main tabs' filters have loaded.
                if (atStart)
                    ((App)Application.Current).ReloadMainTabbedPage();
                // The path is appended to the fixed base URL, and the test fails if OpenLink
                // returns false.
                return _app.Phone.OpenLink("https://app.moviehall.example/" + path);
            }));
        }

        /// <summary>
        /// Logs the demo user in on the log-in page, which registers the phone's push token for them.
        /// </summary>
        private void LogIn()
        {
            Tap("profile");
            // Tapping profile while logged out is expected to show the log-in page.
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is LoginPage));
            Assert.True(_app.OnMain(() => _app.Phone.Type("Email", Demo) && _app.Phone.Type("Password", "Demo1234")));
            Tap("LOG IN");
            // A successful log-in is expected to land on MoviesPage.
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is MoviesPage));
        }

        /// <summary>
        /// The backend sends a notification to the phone, as the push service delivers it; the
        /// stand-in's note and the notification's title.
        /// </summary>
        private string Notify(string type, string subject, out ElviniaApi.Note note)
        {
            // Phone.Push returns the title the phone shows; Last then takes the newest note on the
            // demo user's list.
            var title = _app.OnMain(() => _app.Phone.Push(type, subject));
            lock (_app.State)
                note = _app.State.FindUser(Demo).Notifications.Last();
            // Comparing tuples checks title, type and subject in one assertion.
            Assert.Equal((title, type, subject), (note.Title, note.Type, note.Subject));
            return title;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MovieLink_OpensThatCinemasDetailsOnThatDate(bool atStart)
        {
            _app.Reset();
            // For example, if today is the 10th, the link carries the 12th formatted as
            // yyyy-MM-dd.
            var date = DateTime.Today.AddDays(2);

            OpenLink($"deeplinks/movie/m03?cinemaId=102&date={date:yyyy-MM-dd}", atStart);

            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is CinemaDetailsPage && _app.Phone.Read().Contains("[Elvinia Northbridge Mall]")));
            var details = (CinemaDetailsViewModel)Top.BindingContext;
            // The Any check on sessions is needed because All alone would pass on an empty list.
            Assert.True(_app.WaitFor(() => details.Filters.Dates.SelectedDate.Date == date && details.Filters.Dates.DateItems.OfType<ViewModels.List.DatePickerItemViewModel>().Any(d => d.Date == date)
                && details.Sessions.MovieSessions.OfType<MovieSessionItemViewModel>().Any() && details.Sessions.MovieSessions.OfType<MovieSessionItemViewModel>().All(m => m.Sessions.All(s => s.Model.ShowTime.Date == date))));
        }

        [Fact]
        public void EventLink_OpensTheEvent()
        {
            _app.Reset();

            OpenLink("deeplinks/event/e2");

            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is EventDetailsPage && _app.Phone.Read().Contains("Family Matinee Week")));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RegistrationLink_OpensRegistration_OrSaysTheUserIsAlreadyRegistered(bool signedIn)
        {
            _app.Reset();
            if (signedIn)
                _app.SignIn();

            OpenLink("deeplinks/registration");

            if (signedIn)
            {
                // A signed-in user gets the already-registered dialog and stays on the Cinemas
                // page.
                Assert.True(_app.WaitFor(() => _app.Phone.Dialogs.OpenDialogs.Any(d => d.Message == StringResources.Info_YouAreAlreadyRegistered)));
                Assert.IsType<CinemasPage>(Top);
            }
            else
            {
                Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is CreateAccountMandatoryPage));
            }
        }

        [Fact]
        public void LogIn_RegistersThePushTokenWithTheBackend()
        {
            _app.Reset();
            lock (_app.State)
            {
                // Unlinking every device from its user means a match afterwards can only come from
                // this log-in.
                foreach (var device in _app.State.Devices.Values)
                    device.User = null;
            }

            LogIn();

            Assert.True(_app.WaitFor(() =>
            {
                lock (_app.State)
                    return _app.State.Devices.Values.Any(d => d.Token == Push.Token && d.User?.Email == Demo);
            }));
        }

        [Fact]
        public void TokenRefresh_UpdatesTheBackendRegistration()
        {
            _app.Reset();
            string registration;
            lock (_app.State)
                registration = _app.State.Devices.Values.Single(d => d.Token == Push.Token).Uuid;

            // A random suffix makes the new token differ from any earlier one.
            _app.OnMain(() => Push.RefreshToken("refreshed-" + Guid.NewGuid().ToString("N")));

            // Finding the new token under the same key shows that the existing registration was
            // updated and not added as a new one.
            Assert.True(_app.WaitFor(() =>
            {
                lock (_app.State)
                    return _app.State.Devices.TryGetValue(registration, out var device) && device.Token == Push.Token;
            }));
        }

        [Fact]
        public void ReceivedNotification_RaisesTheUnreadCounter()
        {
            _app.Reset();
            LogIn();
            Tap("profile");
            var account = (MyAccountViewModel)Top.BindingContext;
            // The notifications menu item, whose Counter shows the unread count.
            var counter = account.Items.Single(i => i.MenuItem == MenuItem.MyAccountNotifications);
            int unread;
            lock (_app.State)
                unread = _app.State.FindUser(Demo).Notifications.Count(n => !n.IsRead);
            // A null Counter counts as 0, so an account with no unread notes still matches.
            Assert.True(_app.WaitFor(() => (counter.Counter ?? 0) == unread));

            Notify("GENERAL", null, out _);

            // The new note must raise the count by exactly one and also switch on the account
            // indicator.
            Assert.True(_app.WaitFor(() => counter.Counter == unread + 1 && ((App)Application.Current).ShowMyAccountIndicator));
        }

        [Theory]
        [InlineData("MOVIE_DETAILS", "m03", typeof(MovieDetailsPage), "Orbit Zero")]
        [InlineData("CINEMA_DETAILS", "101", typeof(CinemaDetailsPage), "Elvinia Northbridge Central")]
        [InlineData("EVENT_DETAILS", "e1", typeof(EventDetailsPage), "Opera Nights")]
        [InlineData("GENERAL", null, typeof(EventsPage), null)]
        public void OpeningANotification_OpensItsSubject_AndMarksItRead(string type, string subject, Type page, string shown)
        {
            _app.Reset();
            LogIn();
            // With the Events tab showing, the GENERAL case, which has no subject, is expected to
            // end on EventsPage.
            Tap("events");
            var title = Notify(type, subject, out var note);

            Tap(title);

            // note is the backend's own object, so its IsRead flag is read under the state lock.
            Assert.True(_app.WaitFor(() =>
            {
                lock (_app.State)
                    return note.IsRead;
            }));
            // A null shown skips the text check; otherwise brackets are trimmed from each line
            // before comparing.
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage.GetType() == page && (shown == null || _app.Phone.Read().Any(line => line.Trim('[', ']') == shown))));
        }

        [Fact]
        public void EachScreen_ReportsItsNameAsItAppears()
        {
            _app.Reset();
            var analytics = ServiceFactory.Instance.Resolve<DroidFirebaseAnalyticsService>();
            // Counting events first means only events raised after this point are checked.
            var before = analytics.Events.Count;

            Tap("cinemas");
            Assert.True(_app.WaitFor(() => _app.Phone.Read().Contains("[Elvinia Northbridge Mall]")));
            Tap("Elvinia Northbridge Mall");
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is CinemaDetailsPage));

            // Only the SCR_ events are kept, in order, so the exact match also fails on a repeated
            // or extra screen report.
            var screens = analytics.Events.Skip(before).Select(e => e.Name).Where(n => n.StartsWith("SCR_")).ToList();
            Assert.Equal(new[] { "SCR_Browse_By_Cinemas", "SCR_Cinema_Details" }, screens);
        }

        [Fact]
        public void APickerPopup_ReportsItsOwnScreenName()
        {
            _app.Reset();
            var analytics = ServiceFactory.Instance.Resolve<DroidFirebaseAnalyticsService>();
            var before = analytics.Events.Count;

            // Tapping the location filter opens the picker popup.
            Tap("All locations");

            Assert.True(_app.WaitFor(() => analytics.Events.Skip(before).Any(e => e.Name == "SCR_Location_Picker")));
        }
    }
}
