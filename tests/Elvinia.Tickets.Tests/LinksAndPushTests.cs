using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BaseTools.Core.DI;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.ViewModels.CinemaDetails;
using Elvinia.Tickets.ViewModels.Common;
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
        private const string Demo = "demo@tickets.example";

        private readonly AppFixture _app;

        public LinksAndPushTests(AppFixture app)
        {
            _app = app;
        }

        private static PushNotificationManager Push => CrossPushNotification.Current;

        private Page Top => _app.OnMain(() => _app.Phone.CurrentPage);

        private void Tap(string text) => Assert.True(_app.OnMain(() => _app.Phone.Tap(text)), "nothing shows " + text);

        private void OpenLink(string path)
        {
            _app.OnMain(() => Application.Current.SendOnAppLinkRequestReceived(new Uri("https://app.moviehall.example/" + path)));
        }

        /// <summary>
        /// A notification the stand-in keeps for the demo user, as its push carries it.
        /// </summary>
        private Dictionary<string, object> Notify(string type, string subject, out ElviniaApi.Note note)
        {
            lock (_app.State)
                note = _app.State.Notify(Demo, "News", "Something new", type, subject);
            var push = new Dictionary<string, object> { ["id"] = note.Id.ToString(), ["type"] = type, ["title"] = note.Title, ["body"] = note.Message };
            if (subject != null)
                push["subject"] = subject;
            return push;
        }

        [Fact]
        public void MovieLink_OpensThatCinemasDetailsOnThatDate()
        {
            _app.Reset();
            var date = DateTime.Today.AddDays(2);

            OpenLink($"deeplinks/movie/m03?cinemaId=102&date={date:yyyy-MM-dd}");

            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is CinemaDetailsPage && _app.Phone.Read().Contains("[Elvinia Northbridge Mall]")));
            var details = (CinemaDetailsViewModel)Top.BindingContext;
            Assert.Equal(date, _app.OnMain(() => details.Filters.Dates.SelectedDate.Date));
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
                Assert.True(_app.WaitFor(() => _app.Phone.Dialogs.OpenDialogs.Any(d => d.Message == StringResources.Info_YouAreAlreadyRegistered)));
                Assert.IsType<MoviesPage>(Top);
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
                foreach (var device in _app.State.Devices.Values)
                    device.User = null;
            }

            Tap("profile");
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is LoginPage));
            Assert.True(_app.OnMain(() => _app.Phone.Type("Email", Demo) && _app.Phone.Type("Password", "Demo1234")));
            Tap("LOG IN");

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

            _app.OnMain(() => Push.RefreshToken("refreshed-" + Guid.NewGuid().ToString("N")));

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
            _app.SignIn();
            Tap("profile");
            var account = (MyAccountViewModel)Top.BindingContext;
            var counter = account.Items.Single(i => i.MenuItem == MenuItem.MyAccountNotifications);
            int unread;
            lock (_app.State)
                unread = _app.State.FindUser(Demo).Notifications.Count(n => !n.IsRead);
            Assert.True(_app.WaitFor(() => (counter.Counter ?? 0) == unread));

            var push = Notify("GENERAL", null, out _);
            _app.OnMain(() => Push.ReceiveNotification(push));

            Assert.True(_app.WaitFor(() => counter.Counter == unread + 1 && ((App)Application.Current).ShowMyAccountIndicator));
        }

        [Theory]
        [InlineData("MOVIE_DETAILS", "m03", typeof(MovieDetailsPage), "Orbit Zero")]
        [InlineData("CINEMA_DETAILS", "101", typeof(CinemaDetailsPage), "Elvinia Northbridge Central")]
        [InlineData("EVENT_DETAILS", "e1", typeof(EventDetailsPage), "Opera Nights")]
        [InlineData("GENERAL", null, typeof(MoviesPage), null)]
        public void OpeningANotification_OpensItsSubject_AndMarksItRead(string type, string subject, Type page, string shown)
        {
            _app.Reset();
            _app.SignIn();
            var push = Notify(type, subject, out var note);

            _app.OnMain(() => Push.OpenNotification(push));

            Assert.True(_app.WaitFor(() =>
            {
                lock (_app.State)
                    return note.IsRead;
            }));
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage.GetType() == page && (shown == null || _app.Phone.Read().Any(line => line.Trim('[', ']') == shown))));
        }

        [Theory]
        [InlineData(SimulationMode.SimulatorDisabled)]
        [InlineData(SimulationMode.SimulateNoInternetAccess)]
        [InlineData(SimulationMode.SimulateUnknownError)]
        [InlineData(SimulationMode.SimulateExceptionWhileExecuting)]
        [InlineData(SimulationMode.SimulateEmptyData)]
        public async Task EachSimulatorMode_ChangesWhatDataCallsReturn(SimulationMode mode)
        {
            _app.Reset();
            var simulator = ServiceFactory.Instance.Resolve<DataSimulatorViewModel>();
            var api = ServiceFactory.Instance.Resolve<IElviniaApiService>();
            _app.OnMain(() => simulator.SelectedModeIndex = simulator.AvailableModes.IndexOf(mode));
            try
            {
                var movies = api.FetchMovies(null, null);
                var movie = api.FetchMovie("m03");
                foreach (var call in new Task[] { movies, movie })
                {
                    var error = await Record.ExceptionAsync(() => call);
                    switch (mode)
                    {
                        case SimulationMode.SimulateNoInternetAccess:
                            Assert.Equal(ErrorKind.NoInternetConnection, Assert.IsType<ApiException>(error).ErrorKind);
                            break;
                        case SimulationMode.SimulateUnknownError:
                            Assert.Equal(ErrorKind.Unknown, Assert.IsType<ApiException>(error).ErrorKind);
                            break;
                        case SimulationMode.SimulateExceptionWhileExecuting:
                            Assert.Equal("Test exception", Assert.IsType<Exception>(error).Message);
                            break;
                        default:
                            Assert.Null(error);
                            break;
                    }
                }

                if (mode == SimulationMode.SimulatorDisabled)
                {
                    Assert.NotEmpty(movies.Result);
                    Assert.Equal("Orbit Zero", movie.Result.Title);
                }
                else if (mode == SimulationMode.SimulateEmptyData)
                {
                    Assert.Empty(movies.Result);
                    Assert.Null(movie.Result);
                }
            }
            finally
            {
                _app.OnMain(() => simulator.SelectedModeIndex = simulator.AvailableModes.IndexOf(SimulationMode.SimulatorDisabled));
            }
        }

        [Fact]
        public void EachScreen_ReportsItsNameAsItAppears()
        {
            _app.Reset();
            var analytics = ServiceFactory.Instance.Resolve<DroidFirebaseAnalyticsService>();
            var before = analytics.Events.Count;

            Tap("cinemas");
            Assert.True(_app.WaitFor(() => _app.Phone.Read().Contains("[Elvinia Northbridge Mall]")));
            Tap("Elvinia Northbridge Mall");
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is CinemaDetailsPage));

            var screens = analytics.Events.Skip(before).Select(e => e.Name).Where(n => n.StartsWith("SCR_")).ToList();
            Assert.Equal(new[] { "SCR_Browse_By_Cinemas", "SCR_Cinema_Details" }, screens);
        }

        [Fact]
        public void APickerPopup_ReportsItsOwnScreenName()
        {
            _app.Reset();
            var analytics = ServiceFactory.Instance.Resolve<DroidFirebaseAnalyticsService>();
            var before = analytics.Events.Count;

            Tap("All locations");

            Assert.True(_app.WaitFor(() => analytics.Events.Skip(before).Any(e => e.Name == "SCR_Location_Picker")));
        }
    }
}
