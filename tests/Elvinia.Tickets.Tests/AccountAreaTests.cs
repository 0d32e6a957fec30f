/*
 * Drives the account area of the app end to end. Each test resets the app, prepares the demo
 * user's data in the test API server's shared State, signs in, taps through the headless phone by
 * visible text, and then checks the screen, the server state and the intents the device started.
 * State is changed and read under a lock on it. The constructor snapshots what the tests change on
 * the demo user, and Dispose puts it back and removes the added apps, so the tests of the App
 * collection don't see each other's changes. Screen reads go through WaitFor or OnMain because
 * Shows must run on the main thread.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Views;
using Elvinia.Tickets.Views.Bookings;
using Elvinia.Tickets.Views.CinemaDetails;
using Elvinia.Tickets.Views.EventDetails;
using Elvinia.Tickets.Views.MovieDetails;
using Xamarin.Forms;
using Xunit;

namespace Elvinia.Tickets.Tests
{
    /// <summary>
    /// Runs in the App collection, sharing one app and server with its other tests and not in
    /// parallel with them.
    /// </summary>
    [Collection("App")]
    public class AccountAreaTests : IDisposable
    {
        private const string Demo = "demo@tickets.example";
        /// <summary>
        /// A resolvable view activity for pkpass files; adding it to InstalledActivities makes the
        /// app find a wallet app on the device.
        /// </summary>
        private static readonly Android.Content.PM.ResolveInfo WalletApp = new Android.Content.PM.ResolveInfo(Intent.ActionView, mimeType: "application/vnd.apple.pkpass");
        /// <summary>
        /// A resolvable SENDTO activity for mailto, so the app finds a mail app.
        /// </summary>
        private static readonly Android.Content.PM.ResolveInfo MailApp = new Android.Content.PM.ResolveInfo(Intent.ActionSendto, "mailto");

        private readonly AppFixture _app;
        private readonly Action _restoreDemoUser;
        /// <summary>
        /// Set by the first Book call of a test, so only that call clears the user's earlier
        /// bookings; xUnit makes a new instance per test, which resets it.
        /// </summary>
        private bool _booked;

        public AccountAreaTests(AppFixture app)
        {
            _app = app;
            // What the jobs change on the demo user is put back after each test, for the other tests.
            lock (_app.State)
            {
                var user = DemoUser();
                // ToList copies the lists, because the restore clears these same list objects
                // before refilling them; plain references would be emptied along with them.
                var (watchlist, notes, history) = (user.Watchlist.ToList(), user.Notifications.ToList(), user.History.ToList());
                var (cinemas, balance, points, newsletter) = (user.FavoriteCinemas, user.CardBalance, user.BonusPoints, user.SendNewsletter);
                _restoreDemoUser = () =>
                {
                    user.Watchlist.Clear();
                    user.Watchlist.AddRange(watchlist);
                    user.Notifications.Clear();
                    user.Notifications.AddRange(notes);
                    user.History.Clear();
                    user.History.AddRange(history);
                    (user.FavoriteCinemas, user.CardBalance, user.BonusPoints, user.SendNewsletter) = (cinemas, balance, points, newsletter);
                };
            }
        }

        /// <summary>
        /// Restores under the lock and removes both added apps, whether or not the test added them.
        /// </summary>
        public void Dispose()
        {
            lock (_app.State)
                _restoreDemoUser();
            AndroidDevice.InstalledActivities.Remove(WalletApp);
            AndroidDevice.InstalledActivities.Remove(MailApp);
        }

        /// <summary>
        /// A reservation at cinema 101 and a paid ticket at 201 must both be listed, each under its
        /// cinema's name in capitals. The reservation's details then offer deletion, and its
        /// barcode page shows the booking code.
        /// </summary>
        [Fact]
        public void MyTickets_ListsBookingsByCinema_AndShowsDetailsAndCode()
        {
            _app.Reset();
            var reservation = Book(false, "101");
            var ticket = Book(true, "201");
            _app.SignIn();

            OpenAccount(StringResources.MyTickets_PageTitle);
            // The list loads from the server, so the screen is polled until both titles appear.
            Assert.True(_app.WaitFor(() => Shows(ticket.Session.Movie.Title) && Shows(reservation.Session.Movie.Title)));
            // Reading outside WaitFor goes through OnMain, since the phone is read on the main
            // thread.
            var lines = _app.OnMain(() => _app.Phone.Read());
            Assert.Contains(reservation.Session.Cinema.Name.ToUpper(), lines);
            Assert.Contains(ticket.Session.Cinema.Name.ToUpper(), lines);

            Tap(reservation.Session.Movie.Title);
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is TicketDetailsPage));
            Assert.Contains(StringResources.TicketDetails_ReservationPageTitle, _app.OnMain(() => _app.Phone.Read()));
            Assert.True(_app.OnMain(() => Shows(StringResources.TicketDetails_DeleteReservation)));

            Tap(StringResources.TicketDetails_ShowReservationBarcode);
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is TicketBarcodePage && Shows(reservation.Code)));
        }

        /// <summary>
        /// Share must start a chooser wrapping an ACTION_SEND of plain text that names the movie,
        /// the cinema and the seat row.
        /// </summary>
        [Fact]
        public void SharingATicketFromItsDetails_ReachesTheDeviceAsAShareIntentWithTheBookingText()
        {
            _app.Reset();
            var ticket = Book(true, "201");
            _app.SignIn();
            OpenTicket(ticket);

            // Intents are counted before the tap, so the wait ends only when a new one is started,
            // and Last is that one.
            var before = StartedCount();
            Tap("share");
            Assert.True(_app.WaitFor(() => StartedCount() > before));

            var chooser = Started().Last();
            Assert.Equal(Intent.ActionChooser, chooser.Action);
            var send = (Intent)chooser.GetParcelableExtra(Intent.ExtraIntent);
            Assert.Equal(Intent.ActionSend, send.Action);
            Assert.Equal("text/plain", send.Type);
            var text = send.GetStringExtra(Intent.ExtraText);
            Assert.Contains(ticket.Session.Movie.Title, text);
            Assert.Contains(ticket.Session.Cinema.Name, text);
            Assert.Contains(ticket.Tickets[0].Seat.RowName, text);
        }

        /// <summary>
        /// The cases: a wallet app with cinema 201 offers the action; without a wallet app it is
        /// hidden; with a wallet app at cinema 103 it is hidden too.
        /// </summary>
        [Theory]
        [InlineData(true, "201", true)]
        [InlineData(false, "201", false)]
        [InlineData(true, "103", false)]
        public void WalletAction_IsOfferedWithAWalletAppOutsideDriveIns_AndHandsThePassToTheDevice(bool walletApp, string cinemaId, bool offered)
        {
            _app.Reset();
            var ticket = Book(true, cinemaId);
            // The app is only added here; Dispose removes it for the next test.
            if (walletApp)
                AndroidDevice.InstalledActivities.Add(WalletApp);
            _app.SignIn();
            OpenTicket(ticket);
            Assert.Equal(offered, _app.OnMain(() => Shows(StringResources.Success_ExportETicket)));
            // When the action isn't offered, the test ends after checking that it is absent.
            if (!offered)
                return;

            var before = StartedCount();
            Tap(StringResources.Success_ExportETicket);
            Assert.True(_app.WaitFor(() => StartedCount() > before));
            var view = Started().Last();
            Assert.Equal(Intent.ActionView, view.Action);
            Assert.Equal("application/vnd.apple.pkpass", view.Type);
            // The pass written to the cache must be for this booking, checked by its code in
            // pass.json.
            Assert.Contains(ticket.Code, PassOnTheDevice());
        }

        [Fact]
        public void ExportToCalendar_AddsTheSessionOnce()
        {
            _app.Reset();
            var ticket = Book(true, "201");
            _app.SignIn();
            OpenTicket(ticket);

            // The export button disappearing marks the export as done. Assert.Single then demands
            // exactly one appointment with the movie title that starts at the showtime and ends
            // the movie's run time in minutes later.
            Tap(StringResources.Success_ExportToCalendar);
            Assert.True(_app.WaitFor(() => !Shows(StringResources.Success_ExportToCalendar)));
            Assert.Single(CalendarPlugin.CalendarManager.Current.Appointments,
                a => a.Title == ticket.Session.Movie.Title && a.Start == ticket.Session.Showtime.DateTime && a.End == a.Start.AddMinutes(ticket.Session.Movie.RunTime));
        }

        /// <summary>
        /// Both answers of the confirmation are tried: Yes must cancel the booking and free its
        /// seat; No must stay on the details page with no dialog open and the seat still held.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DeletingAReservation_AfterConfirming_CancelsItAndReleasesItsSeats(bool confirm)
        {
            _app.Reset();
            var reservation = Book(false, "101");
            _app.SignIn();
            OpenTicket(reservation);

            Tap(StringResources.TicketDetails_DeleteReservation);
            Tap(confirm ? StringResources.Common_Yes : StringResources.Common_No);
            if (confirm)
                Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is MyTicketsPage && !Shows(reservation.Session.Movie.Title)));
            else
                Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is TicketDetailsPage && !_app.Phone.Dialogs.OpenDialogs.Any()));

            // Server state is read under the lock; the seat is still in Held exactly when the
            // deletion was refused.
            lock (_app.State)
            {
                Assert.Equal(confirm, reservation.Cancelled);
                Assert.Equal(!confirm, _app.State.Held(reservation.Session).ContainsKey(reservation.Tickets[0].Seat));
            }
        }

        /// <summary>
        /// Card path: a first card attempt fails, then the booking is paid through the payment
        /// provider and the bonus card balance stays 60. Bonus card path: no payment page appears,
        /// and the 40 for the single ticket is taken from the balance, 60 - 40 = 20.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PayingAReservation_ByCardThroughTheProvider_OrFromTheBonusCard_MakesItPaid(bool bonusCard)
        {
            _app.Reset();
            var reservation = Book(false, "101", bonusCard);
            const float balance = 60;
            lock (_app.State)
                DemoUser().CardBalance = balance;
            _app.SignIn();

            OpenTicket(reservation);
            if (!bonusCard)
            {
                // A declined card payment leaves the reservation to be paid or deleted again.
                Tap(StringResources.TicketDetails_BuyTickets);
                Tap(StringResources.CheckOut_Buy.ToUpper());
                // Pay before the payment is marked paid on the server must end on OrderFailedPage.
                Tap("Pay");
                Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is Views.Payment.OrderFailedPage));
                _app.Reset();
                _app.SignIn();
                OpenTicket(reservation);
                Assert.True(_app.WaitFor(() => Shows(StringResources.TicketDetails_DeleteReservation)));
            }
            Tap(StringResources.TicketDetails_BuyTickets);
            // The single adult ticket costs 4000 cents, shown as "40,00" with a decimal comma.
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is Views.Order.CheckoutPage && Shows("40,00")));
            Tap(StringResources.CheckOut_Buy.ToUpper());
            if (!bonusCard)
            {
                Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is Views.Payment.PaymentPage));
                lock (_app.State)
                {
                    // While the provider's page is open, the server shows a redemption in progress
                    // and nothing paid yet.
                    Assert.True(reservation.RedemptionInProgress);
                    Assert.False(reservation.IsPaid);
                }
                // The order's payment must be marked paid on the server before Pay is tapped, so
                // that Pay leads to success.
                Assert.True(_app.MarkPaid(reservation.Order.Id));
                Tap("Pay");
            }

            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is Views.Payment.OrderSuccessPage));
            lock (_app.State)
            {
                Assert.True(reservation.IsPaid);
                Assert.Equal(bonusCard ? balance - 40 : balance, DemoUser().CardBalance);
            }
        }

        /// <summary>
        /// 39.99 is one cent short of the 40 due, so the purchase must stop at the balance dialog
        /// and leave the reservation unpaid.
        /// </summary>
        [Fact]
        public void PayingAReservationFromTheBonusCard_WithTooLowABalance_IsRefused()
        {
            _app.Reset();
            var reservation = Book(false, "101", true);
            lock (_app.State)
                DemoUser().CardBalance = 39.99f;
            _app.SignIn();

            OpenTicket(reservation);
            Tap(StringResources.TicketDetails_BuyTickets);
            Tap(StringResources.CheckOut_Buy.ToUpper());
            Assert.True(_app.WaitFor(() => _app.Phone.Dialogs.OpenDialogs.Any(d => d.Message == StringResources.CheckOut_DoesNotHaveEnoughBalance)));
            lock (_app.State)
                Assert.False(reservation.IsPaid);
        }

        /// <summary>
        /// The bonus card page must show the card's last digits, balance, points, rewards and
        /// status counts. Export sends a pass holding the card number to the wallet, and a recharge
        /// through the provider adds 20 to the balance.
        /// </summary>
        [Fact]
        public void BonusCard_ShowsBalancePointsAndRewards_GoesToTheWallet_AndRechargesThroughThePaymentProvider()
        {
            _app.Reset();
            var user = DemoUser();
            var balance = user.CardBalance;
            AndroidDevice.InstalledActivities.Add(WalletApp);
            _app.SignIn();

            OpenAccount(StringResources.BonusCard_BonusCard);
            // Substring(12) takes the number from its thirteenth character on, e.g. the last four
            // digits of a 16-digit card number.
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is Views.BonusCard.BonusCardPage && Shows(user.CardNumber.Substring(12))));
            // The balance is formatted with the sq-AL culture, which uses a decimal comma, e.g. 60
            // gives "60,00 €".
            Assert.True(_app.OnMain(() => Shows(string.Format(new System.Globalization.CultureInfo("sq-AL"), "{0:0.00} €", balance))
                && Shows(user.BonusPoints.ToString()) && _app.State.Seed.Rewards.All(r => Shows(r.NameAlt.ToUpper()))
                && Shows(string.Format(StringResources.BonusCard_PointsPlural, user.BonusPointsToExpire))
                && Shows(string.Format(StringResources.BonusCard_BlackstatusCount, user.BlackStatus, user.BlackStatusTotal))));
            var lines = _app.OnMain(() => _app.Phone.Read());
            // The free ticket count must be the line right after the FREE TICKETS label; if the
            // label were missing, IndexOf would give -1 and the first line read would be compared
            // instead.
            Assert.Equal(user.FreeTickets.ToString(), lines[lines.IndexOf(StringResources.BonusCard_FreeTickets.ToUpper()) + 1]);

            Tap(StringResources.BonusCard_ExportToWallet.ToUpper());
            Assert.True(_app.WaitFor(() => Started().LastOrDefault()?.Type == "application/vnd.apple.pkpass"));
            Assert.Contains(user.CardNumber, PassOnTheDevice());

            // The first RECHARGE tap opens the recharge page; the second, on that page, starts the
            // payment.
            Tap(StringResources.BonusCard_Recharge.ToUpper());
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is Views.BonusCard.BonusCardRechargePage));
            Tap(StringResources.BonusCard_Recharge.ToUpper());
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is Views.Payment.PaymentPage));
            string recharge;
            // The newest recharge payment of this user is the one just started; it is looked up
            // under the lock.
            lock (_app.State)
                recharge = _app.State.Payments.Values.Last(p => p.Kind == "recharge" && p.User == user).Id;
            Assert.True(_app.MarkPaid(recharge));
            Tap("Pay");

            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is Views.Payment.OrderSuccessPage && Shows(StringResources.Success_BonusCardRecharged)));
            // The recharge must add 20 to the balance read at the start of the test.
            lock (_app.State)
                Assert.Equal(balance + 20, user.CardBalance);
        }

        [Fact]
        public void Watchlist_ShowsMoviesAndEvents_DeletesTheSelectionInEditMode_AndOpensDetails()
        {
            _app.Reset();
            // m07 is removed in edit mode; m01 and the event e1 stay in that order, and each opens
            // its own details page.
            var (kept, removed, show) = (Movie("m01"), Movie("m07"), _app.State.Seed.Events.First(e => e.Id == "e1"));
            // Watch replaces the watchlist with these three, with e1 stored as an event.
            Watch("m01", "m07", "e1");
            _app.SignIn();

            OpenAccount(StringResources.Watchlist_PageTitle);
            Assert.True(_app.WaitFor(() => Shows(kept.Title) && Shows(removed.Title) && Shows(show.Title)));
            Tap(StringResources.Edit);
            Tap(removed.Title);
            Tap("delete_white");
            Tap(StringResources.Common_Yes);
            Assert.True(_app.WaitFor(() => !Shows(removed.Title) && Shows(kept.Title) && Shows(StringResources.Edit)));
            lock (_app.State)
                Assert.Equal(new[] { "m01", "e1" }, DemoUser().Watchlist.Select(w => w.ItemId));

            Tap(kept.Title);
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is MovieDetailsPage && Shows(kept.Title)));
            // Back returns to the watchlist before the event is tapped.
            _app.OnMain(() => _app.Phone.Back());
            Tap(show.Title);
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is EventDetailsPage && Shows(show.Title)));
        }

        [Fact]
        public void Watchlist_InEditMode_BackAndAnEmptySelectionOnlyLeaveEditMode()
        {
            // In edit mode, Back must leave edit mode but stay on the watchlist, and delete with
            // nothing selected must leave edit mode without a confirmation dialog; the item stays.
            _app.Reset();
            Watch("m01");
            _app.SignIn();
            OpenAccount(StringResources.Watchlist_PageTitle);

            Tap(StringResources.Edit);
            _app.OnMain(() => _app.Phone.Back());
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is WatchlistPage && Shows(StringResources.Edit)));
            Tap(StringResources.Edit);
            Tap("delete_white");
            Assert.True(_app.WaitFor(() => Shows(StringResources.Edit) && !_app.Phone.Dialogs.OpenDialogs.Any()));
            lock (_app.State)
                Assert.Single(DemoUser().Watchlist);
        }

        [Fact]
        public void Notifications_ArePagedFromTheServer_MarkedReadAndDeletedInEditMode()
        {
            // 45 notifications against a first page of 40 check that the rest is loaded on demand;
            // then two are marked read and one is deleted in edit mode.
            _app.Reset();
            lock (_app.State)
            {
                DemoUser().Notifications.Clear();
                // SentDate is Now plus i - 100 minutes, so News 45, at -55 minutes, is the newest
                // and News 1, at -99 minutes, the oldest.
                for (var i = 1; i <= 45; i++)
                    _app.State.Notify(Demo, "News " + i, "Message " + i).SentDate = _app.State.Now.AddMinutes(i - 100);
            }
            _app.SignIn();

            OpenAccount(StringResources.MyAccount_Notifications);
            // The first page must hold 40 items, checked through the view model.
            Assert.True(_app.WaitFor(() => (_app.Phone.CurrentPage.BindingContext as ViewModels.NotificationsViewModel)?.Items.Count == 40));
            // Reading the list through to its last row loads the next page.
            Assert.True(_app.WaitFor(() => NotificationRows() == 45));

            Tap(StringResources.Edit);
            Tap("News 45");
            Tap("News 44");
            Tap(StringResources.Notifications_MarkAsRead.ToUpper());
            Assert.True(_app.WaitFor(() => Shows(StringResources.Edit)));
            Tap(StringResources.Edit);
            Tap("News 43");
            Tap("delete_white");
            // Shows matches substrings; "News 43" is exact enough here, while "News 4" would also
            // match News 44 and News 45.
            Assert.True(_app.WaitFor(() => !Shows("News 43") && Shows("News 44")));
            lock (_app.State)
            {
                var notes = DemoUser().Notifications;
                Assert.Equal(new[] { "News 44", "News 45" }, notes.Where(n => n.IsRead).Select(n => n.Title).OrderBy(t => t));
                Assert.DoesNotContain(notes, n => n.Title == "News 43");
                // 45 less the deleted one leaves 44.
                Assert.Equal(44, notes.Count);
            }
        }

        /// <summary>
        /// Each notification type must open the page of its subject; a GENERAL one with no subject
        /// stays on the list showing its message. Opening must also mark it read on the server.
        /// </summary>
        [Theory]
        [InlineData("MOVIE_DETAILS", "m03", typeof(MovieDetailsPage), "Orbit Zero")]
        [InlineData("EVENT_DETAILS", "e2", typeof(EventDetailsPage), "Family Matinee Week")]
        [InlineData("CINEMA_DETAILS", "102", typeof(CinemaDetailsPage), "Elvinia Northbridge Mall")]
        [InlineData("GENERAL", null, typeof(NotificationsPage), "It is new.")]
        public void OpeningANotification_MarksItRead_AndShowsWhatItIsAbout(string type, string subject, Type page, string shown)
        {
            _app.Reset();
            ElviniaApi.Note note;
            // Notify returns the server's note, so IsRead can be watched after the tap.
            lock (_app.State)
                note = _app.State.Notify(Demo, "Look at this", "It is new.", type, subject);
            _app.SignIn();

            OpenAccount(StringResources.MyAccount_Notifications);
            Tap("Look at this");
            Assert.True(_app.WaitFor(() => page.IsInstanceOfType(_app.Phone.CurrentPage) && Shows(shown) && note.IsRead));
        }

        [Fact]
        public void History_ListsTransactions_AndShowsTheDetailsOfOne()
        {
            // History is cleared and then given one ticket purchase and one card recharge, so the
            // list shows exactly these two kinds; the ticket's details must show the cinema, the
            // movie and its 40,00 € price.
            _app.Reset();
            var ticket = Book(true, "201");
            lock (_app.State)
            {
                DemoUser().History.Clear();
                _app.State.RecordTicketPurchase(ticket, "Card");
                _app.State.AddHistory(DemoUser(), "CardRecharge", null, null, "Recharge 50", 5000, 0, 50, 1, "Card", null);
            }
            _app.SignIn();

            OpenAccount(StringResources.MyAccount_History);
            Assert.True(_app.WaitFor(() => Shows(StringResources.History_TicketBought) && Shows(StringResources.History_BonusCardRecharged)));
            Tap(ticket.Session.Movie.Title);
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is HistoryDetailsPage
                && Shows(ticket.Session.Cinema.Name) && Shows(ticket.Session.Movie.Title) && Shows("40,00 €")));
        }

        [Fact]
        public void InfoServices_SaveTheNewsletterChoiceAndThePushDeviceOnTheServer()
        {
            // Newsletter: the tap must flip the server setting, with null counting as off. Push:
            // two taps switch the registration away and back, and the server's device list must
            // follow each one.
            _app.Reset();
            bool? newsletter;
            lock (_app.State)
                newsletter = DemoUser().SendNewsletter;
            _app.SignIn();
            OpenAccount(StringResources.MyAccount_Settings, StringResources.Settings_InfoServices);
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is InfoServicesPage && Shows(StringResources.InfoServices_Weekly)));

            Tap(StringResources.InfoServices_Weekly);
            // newsletter != true turns null or false into true, and true into false.
            Assert.True(_app.WaitFor(() => DemoUser().SendNewsletter == (newsletter != true)));

            var push = _app.OnMain(() => ((ViewModels.InfoServicesViewModel)_app.Phone.CurrentPage.BindingContext).IsPushNotificationsChecked);
            // Toggles to the opposite state and then back, so the push setting ends as it began.
            foreach (var on in new[] { !push, push })
            {
                Tap(StringResources.InfoServices_PushNotifications);
                Assert.True(_app.WaitFor(() => PushDeviceOfDemo() == on && !_app.Phone.Dialogs.OpenDialogs.Any()));
            }

            // Pushes switched off stay off when the tabs are built anew (as after a change of language).
            if (push)
                Tap(StringResources.InfoServices_PushNotifications);
            Assert.True(_app.WaitFor(() => !PushDeviceOfDemo()));
            _app.OnMain(() => ((App)Application.Current).ReloadMainTabbedPage());
            // WaitFor with 3 must time out and return false: rebuilding the tabs must not register
            // the device again.
            Assert.False(_app.WaitFor(() => PushDeviceOfDemo(), 3));
            // When pushes were on at the start, they are switched back on through the service so
            // later tests find them as before; the task isn't awaited.
            if (push)
                _app.OnMainAsync(() => BaseTools.Core.DI.ServiceFactory.Instance.Resolve<Services.IPushNotificationService>().ChangeIsEnabled(true));
        }

        [Theory]
        [InlineData(nameof(StringResources.Info_BonusCard), "bonus-card")]
        [InlineData(nameof(StringResources.Info_Impressum), "impressum")]
        [InlineData(nameof(StringResources.Info_B2BContact), "b2b")]
        [InlineData(nameof(StringResources.Info_Developer), "developer")]
        public void InfoWebPages_ShowTheServersPage(string row, string page)
        {
            // Each information row must open a WebView on the server's information page and show
            // that page's seeded text.
            _app.Reset();
            _app.SignIn();
            // Rows are given by resource key and looked up, so the tapped text follows the current
            // language.
            OpenAccount(StringResources.MyAccount_Information, StringResources.ResourceManager.GetString(row));

            var address = ElviniaApi.ElviniaApiServer.AddressOf(_app.Server) + "information/" + page;
            Assert.True(_app.WaitFor(() => _app.Phone.Elements().OfType<WebView>().Any(w => (w.Source as UrlWebViewSource)?.Url == address)
                && Shows(_app.State.Seed.InfoPages[page])));
        }

        [Theory]
        [InlineData(nameof(StringResources.Info_Help), "contactHelp")]
        [InlineData(nameof(StringResources.Info_Feedback), "feedback")]
        public void HelpAndFeedback_ShowTheContact_AndWriteToItWithTheMailApp(string row, string contact)
        {
            // The help or feedback contact text from the seed must show; tapping its mail address
            // must start a SENDTO with that address as the only recipient and the seeded subject.
            _app.Reset();
            var seed = contact == "feedback" ? _app.State.Seed.Feedback : _app.State.Seed.ContactHelp;
            AndroidDevice.InstalledActivities.Add(MailApp);
            _app.SignIn();
            OpenAccount(StringResources.MyAccount_Information, StringResources.ResourceManager.GetString(row));
            Assert.True(_app.WaitFor(() => Shows(seed["text"].ToString())));

            var before = StartedCount();
            Tap(seed["mail"].ToString());
            Assert.True(_app.WaitFor(() => StartedCount() > before));
            var mail = Started().Last();
            Assert.Equal(Intent.ActionSendto, mail.Action);
            Assert.Equal(new[] { seed["mail"].ToString() }, mail.GetStringArrayExtra(Intent.ExtraEmail));
            Assert.Equal(seed["mail_subject"].ToString(), mail.GetStringExtra(Intent.ExtraSubject));
        }

        [Fact]
        public void LegalDocument_IsDownloadedAndOpenedOnTheDevice()
        {
            _app.Reset();
            _app.SignIn();
            OpenAccount(StringResources.MyAccount_Information, StringResources.Info_LegalInfo);

            // Tapping the privacy policy must hand the device a view intent whose data ends in the
            // PDF's file name.
            var before = StartedCount();
            Tap("Privacy policy");
            Assert.True(_app.WaitFor(() => StartedCount() > before));
            var view = Started().Last();
            Assert.Equal(Intent.ActionView, view.Action);
            Assert.EndsWith("privacy-policy.pdf", view.Data.ToString());
        }

        [Fact]
        public void FavouriteCinemas_SavedOnTheServer_ReloadTheFilters()
        {
            // Tapping Northbridge Mall adds cinema 102 to the favourites on the server, and the
            // filter list must then reload with 102 in it.
            _app.Reset();
            _app.SignIn();
            OpenAccount(StringResources.MyAccount_Settings, StringResources.Settings_FavoriteCinemas_Title);
            Assert.True(_app.WaitFor(_app.ListLoaded<ViewModels.FavoriteCinemasViewModel>));

            Tap("ELVINIA NORTHBRIDGE MALL");
            Tap(StringResources.Settings_Favorite_Apply.ToUpper());
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is SettingsPage));
            // The sorted set requires the other two cinemas to have been favourites already before
            // the tap.
            lock (_app.State)
                Assert.Equal(new[] { "101", "102", "201" }, DemoUser().FavoriteCinemas.OrderBy(id => id));
            Assert.True(_app.WaitFor(() => App.SimpleFiltersViewModel.LocationItems.Any(l => l.Model?.Id == "102")));
        }

        [Fact]
        public void FavouriteCinemas_TheLastOneCanNotBeUnselected()
        {
            // With a single favourite left, the tap must show the last-cinema message and hide
            // Apply instead of unselecting it.
            _app.Reset();
            // Assigning a new list is undone by Dispose, which puts back the list reference saved
            // in the constructor.
            lock (_app.State)
                DemoUser().FavoriteCinemas = new System.Collections.Generic.List<string> { "101" };
            _app.SignIn();
            OpenAccount(StringResources.MyAccount_Settings, StringResources.Settings_FavoriteCinemas_Title);
            Assert.True(_app.WaitFor(_app.ListLoaded<ViewModels.FavoriteCinemasViewModel>));

            Tap("ELVINIA NORTHBRIDGE CENTRAL");
            Assert.True(_app.WaitFor(() => Shows(StringResources.Settings_Favorite_LastCinemaMessage.ToUpper()) && !Shows(StringResources.Settings_Favorite_Apply.ToUpper())));
        }

        /// <summary>
        /// True when the server has a device of the demo user with this phone's push token.
        /// </summary>
        private bool PushDeviceOfDemo()
        {
            lock (_app.State)
                return _app.State.Devices.Values.Any(d => d.User == DemoUser() && d.Token == Plugin.PushNotification.CrossPushNotification.Current.Token);
        }

        /// <summary>
        /// Counts the rows that begin with "News "; it reads the screen, so it runs inside WaitFor.
        /// </summary>
        private int NotificationRows() => _app.Phone.Read().Count(line => line.StartsWith("News "));

        private ElviniaApi.Movie Movie(string id) => _app.State.Seed.Movies.First(m => m.Id == id);

        private void Watch(params string[] ids)
        {
            lock (_app.State)
            {
                var user = DemoUser();
                user.Watchlist.Clear();
                // Ids starting with "e" are stored as events, each under a new id.
                foreach (var id in ids)
                    user.Watchlist.Add(new ElviniaApi.WatchItem { Id = _app.State.NewId("w"), ItemId = id, IsEvent = id.StartsWith("e") });
            }
        }

        /// <summary>
        /// The pass.json of the pass the app last handed to the device.
        /// </summary>
        private static string PassOnTheDevice()
        {
            // A .pkpass file is a zip archive; OpenRead throws if the app never wrote it, and
            // GetEntry gives null when pass.json is missing, so Open then throws.
            using (var zip = ZipFile.OpenRead(Path.Combine(Android.App.Application.Context.CacheDir.AbsolutePath, "AppleWalletBundle.pkpass")))
            using (var reader = new StreamReader(zip.GetEntry("pass.json").Open()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Callers take the lock on State first.
        /// </summary>
        private ElviniaApi.User DemoUser() => _app.State.FindUser(Demo);

        private ElviniaApi.Booking Book(bool paid, string cinemaId, bool bonusCard = false, string email = Demo)
        {
            var state = _app.State;
            lock (state)
            {
                var user = state.FindUser(email);
                // Each job starts from the bookings it makes itself, each of another movie.
                if (!_booked)
                    state.Bookings.RemoveAll(b => b.User == user);
                _booked = true;
                // Takes the first upcoming session at the cinema with an empty status, no held
                // seats and a movie this user has no booking for; First throws
                // InvalidOperationException when none is left.
                var session = state.Upcoming.First(s => s.Cinema.Id == cinemaId && state.SessionStatus(s) == string.Empty && state.Held(s).Count == 0
                    && !state.Bookings.Any(b => b.User == user && b.Session.Movie == s.Movie));
                // The order expires 10 minutes after the server's Now.
                var order = new ElviniaApi.Order { Id = state.NewId("o"), User = user, CinemaId = cinemaId, Session = session, Expires = state.Now.AddMinutes(10) };
                // One adult ticket of 4000 cents, on the first seat that isn't a wheelchair place,
                // gives the 40,00 the payment tests expect.
                order.Tickets.Add(new ElviniaApi.SeatTicket { Seat = state.SeatsOf(session).First(s => !s.Wheelchair), Code = "ADULT", Description = "Adult", PriceInCents = 4000 });
                state.Orders[order.Id] = order;
                return state.CreateBooking(order, paid, bonusCard);
            }
        }

        private void OpenAccount(params string[] rows)
        {
            // Each step taps by visible text after waiting, so the rows open one after another.
            Tap("profile");
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is MyAccountPage));
            foreach (var row in rows)
                Tap(row);
        }

        private void OpenTicket(ElviniaApi.Booking booking)
        {
            OpenAccount(StringResources.MyTickets_PageTitle);
            Tap(booking.Session.Movie.Title);
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is TicketDetailsPage));
        }

        private void Tap(string text)
        {
            // WaitFor retries the tap until something showing the text is found, so a tap made
            // before the page is drawn still lands; on failure the message names the missing text.
            Assert.True(_app.WaitFor(() => _app.Phone.Tap(text)), "nothing shows " + text);
        }

        /// <summary>
        /// Whether the screen shows the text; read on the main thread (inside WaitFor or OnMain).
        /// </summary>
        private bool Shows(string text)
        {
            // Matches a substring of any line, e.g. "40,00" matches a line reading "40,00 €".
            return _app.Phone.Read().Any(line => line.Contains(text));
        }

        private static Intent[] Started()
        {
            // Copies the list under its lock, so counting and Last work on one consistent
            // snapshot.
            lock (AndroidDevice.StartedActivities)
                return AndroidDevice.StartedActivities.ToArray();
        }

        private static int StartedCount() => Started().Length;
    }
}
