using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Models.Parameters;
using Elvinia.Tickets.Data.Models.Requests;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Data.SharedPreferences;
using Xunit;
using ApiException = Elvinia.Tickets.Data.Exceptions.ApiException;

namespace Elvinia.Tickets.Data.Tests
{
    [Collection("Api")]
    public class ApiStandInTests
    {
        private readonly ApiFixture _fixture;

        public ApiStandInTests(ApiFixture fixture)
        {
            _fixture = fixture;
        }

        private IElviniaApiService Api => _fixture.Container.Resolve<IElviniaApiService>();

        [Fact]
        public async Task SignUp_SignIn_AndTheTokenIsRefreshedOnceTheServerExpiresIt()
        {
            var email = $"new{Guid.NewGuid():N}@tickets.example";
            await Api.CreateUser(new User { Email = email, Password = "Secret123", FirstName = "Ana", LastName = "Berisha" });

            await Api.SignIn(email, "Secret123");
            var firstToken = SecureSettings.AuthToken;
            Assert.Equal(email, (await Api.GetUser()).Email);

            lock (_fixture.State)
            {
                _fixture.State.ExpireTokens(email);
            }

            Assert.Equal("Berisha", (await Api.GetUser()).LastName);
            Assert.NotEqual(firstToken, SecureSettings.AuthToken);
        }

        [Fact]
        public async Task WrongPassword_IsTheKindTheLoginScreenReads()
        {
            var e = await Assert.ThrowsAsync<ApiException>(() => Api.SignIn("demo@tickets.example", "wrong-password"));
            Assert.Equal(ErrorKind.WrongCredentials, e.ErrorKind);
        }

        [Fact]
        public async Task SignUp_WithATakenEmail_CarriesTheServersMessage()
        {
            var e = await Assert.ThrowsAsync<ApiException>(() =>
                Api.CreateUser(new User { Email = "demo@tickets.example", Password = "Secret123", FirstName = "A", LastName = "B" }));
            Assert.Equal(ErrorKind.ApiErrored, e.ErrorKind);
            Assert.False(string.IsNullOrEmpty(e.ApiError.Message));
        }

        [Fact]
        public async Task Cinemas_AreFetchedAndCached()
        {
            var cinemas = _fixture.Container.Resolve<ICinemasService>();
            var fetched = await cinemas.FetchCinemas(CacheFetchingMode.RealData);
            Assert.NotEmpty(fetched);

            var cached = await cinemas.FetchCinemas(CacheFetchingMode.Cache);
            Assert.Equal(fetched.Select(c => c.Id), cached.Select(c => c.Id));
        }

        [Fact]
        public async Task Reservation_AppearsInTheUsersBookings_AndNotificationsPage()
        {
            await Api.SignIn("demo@tickets.example", "Demo1234");
            ElviniaApi.Session standInSession;
            lock (_fixture.State)
            {
                standInSession = _fixture.State.Upcoming.First(s => s.Showtime > DateTimeOffset.Now.AddHours(3));
            }

            var order = await Api.CreateOrder(standInSession.Cinema.Id);
            await Api.SelectSeats(order.OrderId, standInSession.LocalId, new OrderTicketsRequestData { NumberOfSeats = 2 });
            var booking = await Api.ReserveTickets(order.OrderId);

            var bookings = await _fixture.Container.Resolve<IBookingsService>().FetchBookings(CacheFetchingMode.RealData);
            Assert.Contains(bookings, b => b.Id == booking.Id && !b.IsPaid);

            lock (_fixture.State)
            {
                _fixture.State.Notify("demo@tickets.example", "Hello", "A message");
            }
            var notifications = await _fixture.Container.Resolve<INotificationService>().FetchNotifications(CacheFetchingMode.RealData);
            Assert.Contains(notifications.Items, n => n.Title == "Hello");
        }

        [Fact]
        public async Task SearchPreferences_AreKeptBetweenLoads()
        {
            var settings = _fixture.Container.Resolve<IUserSettingsService>();
            await settings.SaveSearchPreferences(new SearchMovieParameters { SearchTerm = "space", Date = new DateTime(2026, 12, 20) });

            var loaded = await settings.LoadSearchPreferences();
            Assert.Equal("space", loaded.SearchTerm);
            Assert.Equal(new DateTime(2026, 12, 20), loaded.Date);
        }
    }
}
