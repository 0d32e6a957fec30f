using System;
using System.Diagnostics;
using System.Linq;
using BaseTools.Core.DI;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.ViewModels.Bookings;
using Xamarin.Forms;
using Xunit;

namespace Elvinia.Tickets.Tests
{
    /// <summary>
    /// Every test here shares one running app and one server, so tests in this collection do not
    /// run in parallel, and each test calls Reset first because the one before may have left the
    /// app on any page.
    /// </summary>
    [Collection("App")]
    public class PurchaseTests
    {
        /// <summary>
        /// The guest's address typed on the confirm-email page; the test later expects the server's
        /// order to carry exactly this value.
        /// </summary>
        private const string Email = "guest@mail.example";

        private readonly AppFixture _app;

        public PurchaseTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Resolved from the app's container on each use; CurrentOrderId is read only inside OnMain
        /// or WaitFor, on the main thread.
        /// </summary>
        private IOrderService Orders => ServiceFactory.Instance.Resolve<IOrderService>();

        [Fact]
        public void Reserve_EndsOnSuccessWithTheBookingCode_AndTheBookingIsInMyTickets()
        {
            _app.Reset();
            _app.SignIn();
            Buy(ShowSessions());
            var order = Checkout('A');
            // The checkout page is expected to show the hall of the session the server holds for
            // this order; Read returns the page's text lines.
            Assert.Contains(Locked(() => order.Session.Hall.Name), _app.OnMain(() => _app.Phone.Read()));
            // Reserving, not buying, so the booking the server makes is expected to stay unpaid.
            Tap("RESERVE");

            Assert.True(On<OrderSuccessViewModel>());
            var booking = Locked(() => order.Booking);
            Assert.False(booking.IsPaid);
            Assert.Equal(booking.Code, Page<OrderSuccessViewModel>().Booking.Code);
            Tap("SHOW MY RESERVATION");
            Assert.True(On<TicketDetailsViewModel>());

            _app.OnMain(() => _app.Phone.Back());
            _app.OnMain(() => _app.Phone.Back());
            Assert.True(On<MovieDetailsViewModel>());
            _app.OnMain(() => _app.Phone.Back());
            Assert.True(On<MoviesViewModel>());
            Tap("profile");
            // Tapping inside WaitFor retries until the profile page has shown the entry, for up to
            // 15 seconds.
            Assert.True(_app.WaitFor(() => _app.Phone.Tap(StringResources.MyTickets_PageTitle)));
            Assert.True(On<MyTicketsViewModel>());
            Assert.True(_app.WaitFor(() => _app.Phone.Read().Contains(booking.Session.Movie.Title)));
        }

        [Fact]
        public void BonusCard_PaysTheTotalFromTheBalance()
        {
            _app.Reset();
            _app.SignIn();
            // The balance is read before buying so the charge can be checked below.
            var user = Locked(() => _app.State.FindUser("demo@tickets.example"));
            var balance = Locked(() => user.CardBalance);
            Buy(ShowSessions());
            Tap("checkbox");
            var order = Checkout('B');
            Tap("BUY");

            Assert.True(On<OrderSuccessViewModel>());
            Assert.True(Locked(() => order.Booking.IsPaid && order.IsBonusCard));
            // Expected balance is the old one less the total in units: a balance of 50.00 and
            // TotalCents of 4000 give 50.00 - 40.00 = 10.00, compared to two decimals.
            Assert.Equal(Math.Round(balance - order.TotalCents / 100.0, 2), Locked(() => user.CardBalance), 2);
        }

        [Fact]
        public void CardPayment_AsAGuest_ConfirmsTheEmail_StaysUnpaid_AndEndsOnOrderFailed()
        {
            _app.Reset();
            Buy(ShowSessions());
            var order = Checkout('C');
            Tap("BUY");
            // The first BUY, with the checkout page's box left unticked, must not move on to the
            // email page.
            Assert.False(_app.OnMain(() => _app.Phone.CurrentPage.BindingContext is ConfirmEmailViewModel));
            Tap("checkbox");
            Tap("BUY");

            Assert.True(On<ConfirmEmailViewModel>());
            Type("Enter your email", Email);
            // A second entry that differs from the first must give the mismatch error after
            // SUBMIT.
            Type("Enter your email again", "other@mail.example");
            Tap("SUBMIT");
            Assert.Equal(StringResources.ConfirmEmail_EmailsDoNotMatch, Page<ConfirmEmailViewModel>().EmailConfirmError);
            // The same address in capitals matches it.
            Type("Enter your email again", Email.ToUpperInvariant());
            Tap("SUBMIT");

            Assert.True(On<PaymentViewModel>());
            Assert.Equal(Email, Locked(() => order.Email));
            // The payment page loads headlessly, so tapping its Pay link is retried until the link
            // is on the page; the guest's payment was never marked paid, so it ends on the failure
            // page.
            Assert.True(_app.WaitFor(() => _app.Phone.Tap("Pay")));
            Assert.True(On<OrderFailedViewModel>());
            Assert.Equal(StringResources.Failed_PaymentFailedTitle, Page<OrderFailedViewModel>().ErrorTitleText);
            // The server cancels the order and drops its booking only after the failure, so this
            // is waited for rather than read once.
            Assert.True(_app.WaitFor(() => Locked(() => order.Status == ElviniaApi.OrderState.Cancelled && order.Booking == null)));
        }

        [Fact]
        public void CardPayment_MarkedPaidByTheProvider_EndsOnSuccess()
        {
            _app.Reset();
            _app.SignIn();
            Buy(ShowSessions());
            var order = Checkout('D');
            Tap("BUY");
            Assert.True(On<PaymentViewModel>());
            // Pay is marked paid only once the payment page has loaded its link.
            Assert.True(_app.WaitFor(() => _app.Phone.Read().Contains("[Pay]")));

            // The order is marked paid on the server before the link is tapped, so the app finds
            // it paid when the payment page returns.
            Assert.True(_app.MarkPaid(order.Id));
            Tap("Pay");

            Assert.True(On<OrderSuccessViewModel>());
            var booking = Locked(() => order.Booking);
            Assert.True(booking.IsPaid);
            Assert.Equal(booking.Code, Page<OrderSuccessViewModel>().Booking.Code);
        }

        [Fact]
        public void DriveIn_OrdersTheCarsChosen()
        {
            _app.Reset();
            Tap("cinemas");
            Assert.True(_app.WaitFor(() => _app.Phone.Tap("ELVINIA DRIVE-IN NORTHBRIDGE")));
            SessionItemViewModel session = null;
            // The session is assigned inside the condition, so the loop keeps the first
            // purchasable session once the cinema's page has loaded its sessions.
            Assert.True(_app.WaitFor(() => (session = Shown<Elvinia.Tickets.ViewModels.CinemaDetails.CinemaDetailsViewModel>()?.Sessions.MovieSessions
                .OfType<MovieSessionItemViewModel>().SelectMany(m => m.Sessions).FirstOrDefault(s => s.CanPurchaseTickets)) != null));
            Buy(session);
            // A single "+" then NEXT: the server's order is expected to carry exactly one ticket.
            Tap("+");
            Tap("NEXT");

            Assert.True(On<CheckoutViewModel>());
            // The order id is read on the main thread, then the server's order is looked up under
            // the lock.
            Assert.Single(Locked(() => _app.State.Orders[_app.OnMain(() => Orders.CurrentOrderId)].Tickets));
        }

        [Fact]
        public void Guest_IsSentToLogIn_AndComesBackWithTheBonusCard()
        {
            _app.Reset();
            Buy(ShowSessions());
            // Before signing in, the bonus card is not offered on the tickets page.
            Assert.False(Page<PurchaseTicketsViewModel>().IsBonusCardAvailable);
            Tap("LOG IN");
            Assert.True(On<Elvinia.Tickets.ViewModels.Login.LoginViewModel>());
            Type("Email", "demo@tickets.example");
            Type("Password", "Demo1234");
            Tap("LOG IN");

            // After signing in the app is expected to come back to the tickets page, now offering
            // the bonus card, with its box unticked.
            Assert.True(_app.WaitFor(() => Shown<PurchaseTicketsViewModel>()?.IsBonusCardAvailable == true));
            Assert.Contains("[checkbox off]", _app.OnMain(() => _app.Phone.Read()));
        }

        [Fact]
        public void ASessionPastItsOnlineSaleWindow_SaysSo()
        {
            _app.Reset();
            var red = Locked(() => _app.State.Rules.RedSessionTTL);
            // Online sale ends RedSessionTTL seconds before the show: 8 days is 691200 s, and a
            // session about 30 h away (108000 s) is already past that point.
            Locked(() => _app.State.Rules.RedSessionTTL = 8 * 24 * 3600);
            try
            {
                var session = ShowSessions();
                // The session's button is clicked directly rather than through Buy, since no
                // tickets page is expected to open.
                _app.OnMain(() => _app.Phone.Elements().OfType<Button>().First(b => b.BindingContext == session).SendClicked());

                Assert.True(_app.WaitFor(() => _app.Phone.Dialogs.OpenDialogs.Any(d => d.Message == StringResources.PurchaseTimer_YouCannotBuyTicketsOnline)));
                Tap("OK");
                Assert.True(On<MovieDetailsViewModel>());
            }
            finally
            {
                Locked(() => _app.State.Rules.RedSessionTTL = red);
            }
        }

        [Fact]
        public void SeatPlan_ShowsSeatsAnotherOrderHolds_AsTaken_AndItsSeatsDetails()
        {
            _app.Reset();
            var session = ShowSessions();
            // Another order takes a seat in row E before the seat plan loads, so the plan should
            // not offer that seat.
            var other = _app.OnMain(() => SelectSeatAsAnotherPhone(session.Model));
            Buy(session);
            Tap("+");
            Tap("NEXT");
            Assert.True(_app.WaitFor(() => _app.Phone.Read().Any(line => line.StartsWith("[E-"))));

            var shown = _app.OnMain(() => _app.Phone.Read());
            // A taken seat is not shown as a link, while the next seat in the row is.
            Assert.DoesNotContain($"[E-{other}]", shown);
            Assert.Contains($"[E-{other + 1}]", shown);

            // Taken by another phone after the plan was shown: the refusal shows once loading is gone.
            var taken = _app.OnMain(() => SelectSeatAsAnotherPhone(session.Model));
            Tap($"E-{taken}");
            Assert.True(_app.WaitFor(() => _app.Phone.Dialogs.OpenDialogs.Any(d => d.Message == "This seat is already taken.")));
            // When the refusal shows, the loading dialog must already be closed.
            Assert.DoesNotContain(_app.OnMain(() => _app.Phone.Dialogs.OpenDialogs), d => d.Kind == Acr.UserDialogs.DialogKind.Loading);
            Tap("OK");

            Tap("MORE");
            Assert.True(On<SeatsDetailsViewModel>());
            var areas = Locked(() => _app.State.Seed.AreaCategories.Select(a => a.DisplayName).ToList());
            // The seats details page lists the seed's area categories in the same order.
            Assert.Equal(areas, Page<SeatsDetailsViewModel>().AreaCategoriesCollection.Select(a => a.DisplayName));
        }

        [Theory]
        [InlineData(false, 11)]
        [InlineData(true, 7)]
        public void TicketCounts_StopAtTheSessionsLimit(bool bonusCard, int taps)
        {
            _app.Reset();
            _app.SignIn();
            Buy(ShowSessions());
            if (bonusCard)
                Tap("checkbox");
            for (var i = 0; i < taps; i++)
                Tap("+");

            var limit = Locked(() => bonusCard ? _app.State.Rules.MaxBonusCardTickets : _app.State.Rules.MaxTickets);
            Assert.Equal(limit, Page<PurchaseTicketsViewModel>().ResultAdultCounter);
            // The snackbar service is cast to its concrete type to read the text it is showing.
            var snackbar = ((DroidSnackbarService)ServiceFactory.Instance.Resolve<ISnackbarService>()).CurrentText;
            Assert.Contains(limit.ToString(), snackbar);
        }

        [Fact]
        public void Reserve_OverTheReservationLimit_IsRefused()
        {
            _app.Reset();
            // Signs in as a second account, away from the demo account that other tests book with.
            _app.SignIn("plain@tickets.example", "Plain1234");
            var max = Locked(() => _app.State.Rules.MaxReservedTickets);
            // With the limit at 1, the "+" here and the one in Checkout make two tickets, one over
            // the limit.
            Locked(() => _app.State.Rules.MaxReservedTickets = 1);
            try
            {
                Buy(ShowSessions());
                Tap("+");
                var order = Checkout('F');
                Tap("RESERVE");

                Assert.True(_app.WaitFor(() => _app.Phone.Dialogs.OpenDialogs.Any(d => d.Message == string.Format(StringResources.CheckOut_TicketReservationLimitation, 1, 1))));
                Tap("OK");
                // The refused reservation makes no booking, and the order still holds its seats.
                Assert.True(Locked(() => order.Booking == null && order.HoldsSeats));
            }
            finally
            {
                Locked(() => _app.State.Rules.MaxReservedTickets = max);
                // Two Back presses leave the checkout and the seat plan.
                _app.OnMain(() => _app.Phone.Back());
                _app.OnMain(() => _app.Phone.Back());
            }
        }

        [Fact]
        public void BonusCard_WithTooLowABalance_IsRefused()
        {
            _app.Reset();
            _app.SignIn();
            var user = Locked(() => _app.State.FindUser("demo@tickets.example"));
            var balance = Locked(() => user.CardBalance);
            // A balance of 1 is too low for any total.
            Locked(() => user.CardBalance = 1);
            try
            {
                Buy(ShowSessions());
                Tap("checkbox");
                var order = Checkout('B');
                Tap("BUY");

                Assert.True(_app.WaitFor(() => _app.Phone.Dialogs.OpenDialogs.Any(d => d.Message == StringResources.CheckOut_DoesNotHaveEnoughBalance)));
                Tap("OK");
                // After the refusal there is no booking, and the balance is unchanged.
                Assert.True(Locked(() => order.Booking == null && user.CardBalance == 1));
            }
            finally
            {
                Locked(() => user.CardBalance = balance);
            }
        }

        [Theory]
        [InlineData(false, nameof(StringResources.PurchaseTimer_SelectionOneMinuteLeft))]
        [InlineData(true, nameof(StringResources.PurchaseTimer_SessionOneMinuteLeft))]
        public void OrderTimers_StartedAtSeatSelection_WarnAMinuteBeforeTheirTimeRunsOut(bool saleWindow, string messageKey)
        {
            _app.Reset();
            _app.SignIn();
            var session = ShowSessions();
            // For the sale window the time is counted from now; for the order timer it is
            // restarted just before the seat is picked, when the order's time begins.
            var watch = Stopwatch.StartNew();
            // 62 seconds left and a warning one minute before means it is due about 2 seconds in;
            // the test expects it between 2 and 10 seconds.
            WithTimeLeft(session, saleWindow, 62, () =>
            {
                Buy(session);
                Tap("+");
                Tap("NEXT");
                if (!saleWindow)
                    watch.Restart();
                SelectSeat('E');

                // Another app covers this one meanwhile: the warning waits until it is back.
                var other = _app.OnMain(() => Android.StandIn.AndroidDevice.Launch<Android.App.Activity>());
                Assert.False(_app.WaitFor(() => _app.Phone.Dialogs.OpenDialogs.Any(), 4));
                _app.OnMain(() => other.Finish());
                Assert.True(_app.WaitFor(() => _app.Phone.Dialogs.OpenDialogs.Any()));
                Assert.InRange(watch.Elapsed.TotalSeconds, 2, 10);
                // The theory passes the resource key, because attribute arguments must be
                // constants, and the text is looked up here.
                Assert.Equal(StringResources.ResourceManager.GetString(messageKey), _app.OnMain(() => _app.Phone.Dialogs.OpenDialogs.Single().Message));
                Tap("OK");
                _app.OnMain(() => _app.Phone.Back());
            });
        }

        [Theory]
        [InlineData(false, 3)]
        [InlineData(true, 6)]
        public void OrderTimers_WhenTheTimeRunsOut_EndTheOrder(bool saleWindow, int seconds)
        {
            _app.Reset();
            _app.SignIn();
            var session = ShowSessions();
            WithTimeLeft(session, saleWindow, seconds, () =>
            {
                Buy(session);
                Tap("+");
                Tap("NEXT");
                var order = SelectSeat('E');

                var over = saleWindow ? StringResources.PurchaseTimer_SessionIsOver : StringResources.PurchaseTimer_SelectionIsOver;
                Assert.True(_app.WaitFor(() => _app.Phone.Dialogs.OpenDialogs.Any(d => d.Message == over)));
                Tap("OK");

                if (saleWindow)
                    Assert.True(On<MovieDetailsViewModel>());
                else
                    Assert.True(_app.WaitFor(() => Shown<SeatPlanViewModel>()?.IsSeatsSelected == false && Shown<SeatPlanViewModel>().Data != null));
                // The app drops its current order id, and the server no longer holds any seat for
                // the order.
                Assert.True(_app.WaitFor(() => string.IsNullOrEmpty(Orders.CurrentOrderId)));
                Assert.False(Locked(() => _app.State.Held(order.Session).ContainsValue(order)));
                if (!saleWindow)
                    _app.OnMain(() => _app.Phone.Back());
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LeavingTheFlow_CancelsTheOrder_AndReleasesItsSeats(bool fromPayment)
        {
            _app.Reset();
            _app.SignIn();
            Buy(ShowSessions());
            Tap("+");
            Tap("NEXT");
            var order = SelectSeat('D');
            if (fromPayment)
            {
                Tap("NEXT");
                Assert.True(On<CheckoutViewModel>());
                Tap("BUY");
                Assert.True(On<PaymentViewModel>());
            }

            _app.OnMain(() => _app.Phone.Back());
            if (fromPayment)
            {
                Assert.True(_app.WaitFor(() => _app.Phone.Dialogs.OpenDialogs.Any(d => d.Message == StringResources.Payment_DoYouReallyWantToCancelYourOrder)));
                Tap(StringResources.Common_Yes);
            }

            Assert.True(fromPayment ? On<MovieDetailsViewModel>() : On<PurchaseTicketsViewModel>());
            Assert.True(_app.WaitFor(() => Locked(() => order.Status == ElviniaApi.OrderState.Cancelled)));
            Assert.False(Locked(() => _app.State.Held(order.Session).ContainsValue(order)));
        }

        /// <summary>
        /// The movie's details on the next day, as a user picks them; the first session sold online
        /// with a seat plan.
        /// </summary>
        private SessionItemViewModel ShowSessions()
        {
            // The movie is found by its seed id, and its title is what gets tapped in the list.
            var movie = Locked(() => _app.State.Seed.Movies.First(m => m.Id == "m07").Title);
            Assert.True(_app.WaitFor(() => _app.Phone.Tap(movie)));
            Assert.True(On<MovieDetailsViewModel>());
            // If "Tomorrow" is not already shown, the day picker is opened through "Today".
            if (!_app.WaitFor(() => _app.Phone.Read().Contains("Tomorrow"), 1))
            {
                Tap("Today");
                Assert.True(_app.WaitFor(() => _app.Phone.Tap("Tomorrow")));
            }
            SessionItemViewModel session = null;
            // Keeps only sessions with a seat plan whose show date is after today.
            Assert.True(_app.WaitFor(() => (session = (Shown<MovieDetailsViewModel>()?.Sessions as MovieSessionsViewModel)?.CinemaSessions
                .OfType<CinemaSessionItemViewModel>().SelectMany(c => c.Sessions)
                .FirstOrDefault(s => s.Model.IsAllocatedSeating == true && s.Model.ShowTime.Date > DateTime.Today)) != null));
            return session;
        }

        /// <summary>Taps the session's time, and waits for its tickets page.</summary>
        private void Buy(SessionItemViewModel session)
        {
            // The button bound to the session is clicked directly; this opens that session's
            // tickets page.
            _app.OnMain(() => _app.Phone.Elements().OfType<Button>().First(b => b.BindingContext == session).SendClicked());
            Assert.True(_app.WaitFor(() => Shown<PurchaseTicketsViewModel>()?.Data != null));
        }

        /// <summary>One ticket, the first free seat of the row, on to checkout; the server's order.</summary>
        private ElviniaApi.Order Checkout(char row)
        {
            Tap("+");
            Tap("NEXT");
            var order = SelectSeat(row);
            Tap("NEXT");
            Assert.True(On<CheckoutViewModel>());
            return order;
        }

        /// <summary>Taps the first free seat of the row; the server's order that now holds it.</summary>
        private ElviniaApi.Order SelectSeat(char row)
        {
            string seat = null;
            // Seats read as lines such as "[E-12]"; trimming the brackets gives the text to tap.
            Assert.True(_app.WaitFor(() => (seat = _app.Phone.Read().FirstOrDefault(line => line.StartsWith($"[{row}-"))) != null));
            Tap(seat.Trim('[', ']'));
            // IsSeatsSelected turns true once the app holds the seat, and from then on
            // CurrentOrderId names the order.
            Assert.True(_app.WaitFor(() => Shown<SeatPlanViewModel>().IsSeatsSelected));
            var orderId = _app.OnMain(() => Orders.CurrentOrderId);
            return Locked(() => _app.State.Orders[orderId]);
        }

        /// <summary>
        /// Another phone takes the first free seat of row E in the session; its number in the row.
        /// </summary>
        private int SelectSeatAsAnotherPhone(Elvinia.Tickets.Data.Models.Session session)
        {
            // The free-seat check and the insert happen under one lock, so no other locked change
            // to the state falls between them.
            lock (_app.State)
            {
                var server = _app.State.Sessions.First(s => s.Id == session.Id);
                var held = _app.State.Held(server);
                // Takes the free seat with the lowest column in row E, but returns its Number.
                var seat = _app.State.SeatsOf(server).Where(s => s.RowName == "E" && !held.ContainsKey(s)).OrderBy(s => s.Col).First();
                // A ten-minute, one-ticket order is put straight into the server's orders, which
                // the seat plan is then expected to show as taken.
                var order = new ElviniaApi.Order { Id = Guid.NewGuid().ToString("N"), CinemaId = server.Cinema.Id, Session = server, Expires = _app.State.Now.AddMinutes(10) };
                order.Tickets.Add(new ElviniaApi.SeatTicket { Seat = seat, Code = "ADULT", PriceInCents = 4000 });
                _app.State.Orders[order.Id] = order;
                return seat.Number;
            }
        }

        /// <summary>
        /// Runs the steps with the server's restrictions set so that the order's time, or the
        /// session's online sale, ends the given seconds after now.
        /// </summary>
        private void WithTimeLeft(SessionItemViewModel session, bool saleWindow, int seconds, Action steps)
        {
            // Both limits are saved as one pair and restored together, whichever was changed.
            var rules = Locked(() => (_app.State.Rules.OrderTTL, _app.State.Rules.RedSessionTTL));
            Locked(() =>
            {
                if (saleWindow)
                    _app.State.Rules.RedSessionTTL = (int)(session.Model.ShowTime - DateTimeOffset.Now).TotalSeconds - seconds;
                else
                    _app.State.Rules.OrderTTL = seconds;
                // The result is discarded; Locked only takes a function that returns a value.
                return true;
            });
            try
            {
                steps();
            }
            finally
            {
                Locked(() => (_app.State.Rules.OrderTTL, _app.State.Rules.RedSessionTTL) = rules);
            }
        }

        private T Locked<T>(Func<T> read)
        {
            lock (_app.State)
                return read();
        }

        /// <summary>
        /// Reads the current page's model on the main thread, null if it is of another type.
        /// </summary>
        private T Page<T>() where T : class => _app.OnMain(() => Shown<T>());

        /// <summary>The current page's model; on the main thread.</summary>
        private T Shown<T>() where T : class => _app.Phone.CurrentPage?.BindingContext as T;

        /// <summary>
        /// Waits up to 15 seconds for a page of that model to be current.
        /// </summary>
        private bool On<T>() where T : class => _app.WaitFor(() => _app.Phone.CurrentPage?.BindingContext is T);

        /// <summary>
        /// The tapped text is the assertion's message, so a failed tap names what was missing.
        /// </summary>
        private void Tap(string text) => Assert.True(_app.OnMain(() => _app.Phone.Tap(text)), text);

        private void Type(string field, string text) => Assert.True(_app.OnMain(() => _app.Phone.Type(field, text)), field);
    }
}
