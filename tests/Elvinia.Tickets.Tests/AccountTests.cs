/*
 * Drives the app's account flows from the account tab through a scripted phone and checks the
 * results both on screen and in the fixture's shared State. Each test opens the log-in or
 * my-account page, types and taps by visible text, and waits for the expected page or line to
 * appear. Tests that change a user first create a fresh one with NewUser and sign in through
 * SignInAndOpen, so they don't share or alter the accounts other tests use. State is read and
 * changed under its own lock, and Dispose closes any log-in modal so the next test starts on the
 * tabs.
 */
using System;
using System.Linq;
using BaseTools.Core.DI;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.ViewModels.Login;
using Elvinia.Tickets.Views;
using Elvinia.Tickets.Views.Login;
using Elvinia.Tickets.Views.Navigation;
using Elvinia.Tickets.Views.PersonalData;
using Xamarin.Forms;
using Xunit;

namespace Elvinia.Tickets.Tests
{
    /// <summary>
    /// Log-in, registration, my account and personal data, driven from the account tab as the phone
    /// would. Jobs that change a user work on a new user of their own.
    /// </summary>
    [Collection("App")]
    public class AccountTests : IDisposable
    {
        /// <summary>
        /// Shared by NewUser and SignInAndOpen, and used inside InlineData, which is why it must be
        /// a const.
        /// </summary>
        private const string Password = "Test1234";
        private readonly AppFixture _app;

        /// <summary>
        /// xUnit builds a new instance for every test, so Reset runs before each test and Dispose
        /// after it; the "App" collection shares one AppFixture and keeps these tests from running
        /// in parallel.
        /// </summary>
        public AccountTests(AppFixture app)
        {
            _app = app;
            _app.Reset();
        }

        // These read the app on the main thread, from inside OnMain or WaitFor.
        private static bool LoggedIn => ServiceFactory.Instance.Resolve<IAccountService>().IsLoggedIn;

        /// <summary>
        /// The cast throws if MainPage is not the tabbed container; the tab can be a NavigationPage
        /// or a modal container page depending on sign-in, hence the Page type.
        /// </summary>
        private static Page AccountTab => ((CustomFreshTabbedFONavigationContainer)Application.Current.MainPage).FirstTabbedPage.Children[App.UserAccountTabIndex];

        /// <summary>
        /// Returns null when no page is shown or its BindingContext is not a T, so callers can test
        /// the result with "is" inside WaitFor.
        /// </summary>
        private T Model<T>() where T : class => _app.Phone.CurrentPage?.BindingContext as T;

        /// <summary>
        /// OnMain hands back the bool from Phone.Tap, so a missing text fails right away with a
        /// message naming it rather than timing out later.
        /// </summary>
        private void Tap(string text) => Assert.True(_app.OnMain(() => _app.Phone.Tap(text)), "nothing shows " + text);

        private void Type(string field, string value) => Assert.True(_app.OnMain(() => _app.Phone.Type(field, value)), "no field " + field);

        /// <summary>
        /// Waits rather than checking once, because navigation happens asynchronously after a tap.
        /// </summary>
        private void Shows<TPage>() => Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is TPage), typeof(TPage).Name + " is not shown");

        /// <summary>
        /// Returns a bool instead of asserting, so a caller can assert it, negate it or combine it;
        /// a line matches if it contains the text anywhere, and 5 is passed to WaitFor as its
        /// second argument.
        /// </summary>
        private bool Reads(string line) => _app.WaitFor(() => _app.Phone.Read().Any(l => l.Contains(line)), 5);

        private ElviniaApi.User StandInUser(string email)
        {
            // Taken under the State lock like the other State accesses here; the tests expect null
            // once a user is deleted or renamed.
            lock (_app.State)
                return _app.State.FindUser(email);
        }

        private string NewUser()
        {
            var email = "u" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@tickets.example";
            lock (_app.State)
                _app.State.AddUser(new ElviniaApi.User { Email = email, Password = Password, FirstName = "Tess", LastName = "Tester" });
            return email;
        }

        private void OpenLogIn()
        {
            Tap("profile");
            Shows<LoginPage>();
        }

        /// <summary>
        /// Signs in outside the UI, opens my account, checks the seeded name, then taps each text
        /// in order, each tap expected to move to a new page.
        /// </summary>
        private void SignInAndOpen(string email, params string[] taps)
        {
            _app.SignIn(email, Password);
            Tap("profile");
            Shows<MyAccountPage>();
            Assert.True(Reads("Tess Tester"));
            foreach (var text in taps)
            {
                // The current page is captured before the tap so the wait below can detect that
                // navigation actually happened, not just that some page is shown.
                var page = _app.OnMain(() => _app.Phone.CurrentPage);
                Tap(text);
                Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage != page));
            }
        }

        public void Dispose()
        {
            // A log-in flow left open stays over the tabs through Reset; close it.
            _app.OnMainAsync(async () =>
            {
                while (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                    await Application.Current.MainPage.Navigation.PopModalAsync(false);
            });
        }

        [Fact]
        public void LogIn_WithEmailAndPassword_TurnsTheAccountTabIntoMyAccount()
        {
            // The demo account is read but not changed here, so it can be used without NewUser.
            OpenLogIn();
            Type("Email", "demo@tickets.example");
            Type("Password", "Demo1234");
            Tap("LOG IN");

            // A successful log-in closes the flow and lands on the movies page.
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is MoviesPage));
            Assert.True(_app.OnMain(() => LoggedIn));
            // The account tab may be wrapped in a NavigationPage; its RootPage is checked then,
            // the tab itself otherwise.
            Assert.IsType<MyAccountPage>(_app.OnMain(() => (AccountTab as NavigationPage)?.RootPage ?? AccountTab));
            Tap("profile");
            Assert.True(Reads("Dana Demo"));
        }

        /// <summary>
        /// InlineData needs constants, so the resource name is passed with nameof and looked up
        /// through ResourceManager in the test.
        /// </summary>
        [Theory]
        [InlineData("", "", nameof(StringResources.Login_EmailEmptyError))]
        [InlineData("demo@tickets.example", "", nameof(StringResources.Login_PasswordEmptyError))]
        [InlineData("demo@tickets.example", "Wrong1234", nameof(StringResources.Login_InvalidCredentialsErrorMessage))]
        [InlineData("nobody@tickets.example", "Demo1234", nameof(StringResources.Login_InvalidCredentialsErrorMessage))]
        public void LogIn_RefusedInput_ShowsItsMessageAndStaysSignedOut(string email, string password, string message)
        {
            OpenLogIn();
            Type("Email", email);
            Type("Password", password);
            Tap("LOG IN");

            Assert.True(Reads(StringResources.ResourceManager.GetString(message)));
            Assert.False(_app.OnMain(() => LoggedIn));
            Assert.IsType<LoginPage>(_app.OnMain(() => _app.Phone.CurrentPage));
            // While signed out the account tab stays the modal container that opens the log-in
            // flow.
            Assert.IsAssignableFrom<ITabBarModalContainerPage>(_app.OnMain(() => AccountTab));
        }

        [Fact]
        public void ForgotPassword_SendsTheResetRequestForTheTypedEmail()
        {
            // A new user is needed because the test checks a mail tied to that user's stored
            // password.
            var email = NewUser();
            OpenLogIn();
            Type("Email", email);
            Tap("Forgot password?");
            Shows<ForgotPasswordPage>();
            Tap("SUBMIT");

            Assert.True(Reads(StringResources.ForgotPassword_Success));
            lock (_app.State)
                Assert.Contains(_app.State.Outbox, m => m.To == email && m.Body == _app.State.FindUser(email).Password);
            Tap("OK");
            Shows<LoginPage>();
        }

        [Theory]
        [InlineData("nobody@", nameof(StringResources.ForgotPassword_EmailInvalid))]
        [InlineData("nobody@tickets.example", null)]
        public void ForgotPassword_RefusedEmail_SendsNothing(string email, string message)
        {
            // Counting before the flow lets the final check prove that no mail was added, whatever
            // earlier tests left in Outbox.
            int mails;
            lock (_app.State)
                mails = _app.State.Outbox.Count;
            OpenLogIn();
            Tap("Forgot password?");
            Shows<ForgotPasswordPage>();
            Type("Email", email);
            Tap("SUBMIT");

            // A malformed address stops in the form; an unknown one is refused by the server.
            Assert.True(message != null ? Reads(StringResources.ResourceManager.GetString(message)) : Reads("!! " + StringResources.Common_ErrorTitle));
            lock (_app.State)
                Assert.Equal(mails, _app.State.Outbox.Count);
            // The form stays open after either refusal.
            Assert.IsType<ForgotPasswordPage>(_app.OnMain(() => _app.Phone.CurrentPage));
        }

        /// <summary>
        /// Taps a row of a TModel chooser once its list is loaded, then applies.
        /// </summary>
        private void Choose<TModel>(string row)
        {
            // Without this wait the row may not be rendered yet and Tap would fail with "nothing
            // shows".
            Assert.True(_app.WaitFor(_app.ListLoaded<TModel>));
            Tap(row);
            // APPLY must be readable before it is tapped.
            Assert.True(Reads("APPLY"));
            Tap("APPLY");
        }

        /// <summary>
        /// Chooses the city from the stand-in's lists: the locality first, then its city.
        /// </summary>
        private void ChooseCity<TPage>(string locality, string city)
        {
            // Picking a locality leads straight to the city list, and applying the city returns to
            // the calling page TPage, where the city name must then be shown.
            Tap("City");
            Shows<LocalitySelectionPage>();
            Choose<LocalitySelectionViewModel>(locality);
            Shows<CitySelectionPage>();
            Choose<CitySelectionViewModel>(city);
            Shows<TPage>();
            Assert.True(Reads(city));
        }

        /// <summary>
        /// Fills every registration step with valid data and stops on the confirmation page, so
        /// callers decide what happens at FINISH.
        /// </summary>
        private void RegisterUpToConfirmation(string email)
        {
            OpenLogIn();
            Tap("SIGN UP");
            Shows<CreateAccountMandatoryPage>();
            Type("First name", "Nora");
            Type("Last name", "New");
            Tap("Favourite cinema");
            Shows<FavoriteCinemasPage>();
            // The cinema is picked through its chooser so the form receives the favourite list the
            // same way the phone would.
            Choose<FavoriteCinemasViewModel>("ELVINIA NORTHBRIDGE CENTRAL");
            Shows<CreateAccountMandatoryPage>();
            Type("Email", email);
            Type("Password", "Nora1234");
            Type("Repeat password", "Nora1234");
            Tap("NEXT");
            Shows<CreateAccountOptionalPage>();
            Type("Mobile number", "+10 555 0142");
            // The locality chosen here ends up in the user's Suburb and the city in City, as the
            // check after FINISH shows.
            ChooseCity<CreateAccountOptionalPage>("Northbridge County", "Millford");
            Tap("NEXT");
            Shows<CreateAccountInfoServicesPage>();
            Tap("Weekly newsletter");
            Tap("NEXT");
            Shows<CreateAccountConfirmationPage>();
            // The confirmation page's checkbox is toggled before FINISH in both registration
            // tests.
            Tap("checkbox off");
        }

        [Fact]
        public void Register_FromMandatoryDataToAccountCreated_TheStandInHoldsTheNewUser()
        {
            // Six hex digits from a GUID keep the address unique, so the user is created by this
            // run alone.
            var email = "nora" + Guid.NewGuid().ToString("N").Substring(0, 6) + "@tickets.example";
            RegisterUpToConfirmation(email);
            Tap("FINISH");

            Shows<AccountCreatedPage>();
            var user = StandInUser(email);
            Assert.NotNull(user);
            // A single tuple comparison reports every mismatched field at once; true is expected
            // because "Weekly newsletter" was tapped.
            Assert.Equal(("Nora", "New", "Nora1234", "+10 555 0142", "Millford", "Northbridge County", true), (user.FirstName, user.LastName, user.Password, user.MobilePhone, user.City, user.Suburb, user.SendNewsletter));
            // Exactly one favourite is stored, the cinema picked in RegisterUpToConfirmation.
            Assert.Equal(new[] { "101" }, user.FavoriteCinemas);
            Tap("OK");
            Assert.True(_app.WaitFor(() => _app.Phone.CurrentPage is MoviesPage));
        }

        [Fact]
        public void Register_EmailTakenBeforeFinish_ShowsTheServersRefusalAndCreatesNoOne()
        {
            var email = "nora" + Guid.NewGuid().ToString("N").Substring(0, 6) + "@tickets.example";
            RegisterUpToConfirmation(email);
            // The address is taken after the form has passed its own checks, so only the server's
            // check at FINISH can refuse it.
            lock (_app.State)
                _app.State.AddUser(new ElviniaApi.User { Email = email, Password = Password });
            Tap("FINISH");

            Assert.True(Reads("already used"));
            Assert.IsType<CreateAccountConfirmationPage>(_app.OnMain(() => _app.Phone.CurrentPage));
            lock (_app.State)
                Assert.Single(_app.State.Users, u => u.Email == email);

            // Once the address is free again, FINISH can be tapped again.
            lock (_app.State)
                _app.State.Users.RemoveAll(u => u.Email == email);
            // OK closes the refusal; the form data is kept, so FINISH succeeds once the address is
            // removed.
            Tap("OK");
            Tap("FINISH");
            Shows<AccountCreatedPage>();
        }

        [Theory]
        [InlineData("", "nora@tickets.example", "Nora1234", "Nora1234", true, nameof(StringResources.CreateAccount_FirstNameInvalid))]
        [InlineData("Nora", "nora@tickets", "Nora1234", "Nora1234", true, nameof(StringResources.CreateAccount_EmailInvalid))]
        [InlineData("Nora", "demo@tickets.example", "Nora1234", "Nora1234", true, nameof(StringResources.CreateAccount_EmailOccupied))]
        [InlineData("Nora", "nora@tickets.example", "Nora1234", "Nora12345", true, nameof(StringResources.CreateAccount_RepeatPasswordInvalid))]
        [InlineData("Nora", "nora@tickets.example", "Nora12", "Nora12", true, nameof(StringResources.CreateAccount_PasswordLengthInvalid))]
        [InlineData("Nora", "nora@tickets.example", "noradigits", "noradigits", true, nameof(StringResources.CreateAccount_PasswordInvalid))]
        [InlineData("Nora", "nora@tickets.example", "Nora1234", "Nora1234", false, nameof(StringResources.CreateAccount_FavoriteCinemasInvalid))]
        public void Register_MandatoryStep_StopsOnBadInput(string firstName, string email, string password, string repeat, bool cinema, string message)
        {
            OpenLogIn();
            Tap("SIGN UP");
            Shows<CreateAccountMandatoryPage>();
            Type("First name", firstName);
            Type("Last name", "New");
            Type("Email", email);
            Type("Password", password);
            Type("Repeat password", repeat);
            // Leaving the cinema out is the only way this theory reaches FavoriteCinemasInvalid;
            // every other row supplies one.
            if (cinema)
            {
                // What the cinema chooser hands back when it closes.
                var chosen = _app.State.Seed.Cinemas.Take(1).Select(c => new FavoriteCinema { Id = c.Id, Name = c.Name }).ToList();
                // ReverseInit stands for the chooser returning a list, letting the test skip the
                // chooser pages and keep the run short.
                _app.OnMain(() => Model<CreateAccountMandatoryViewModel>().ReverseInit(chosen));
            }
            Tap("NEXT");

            Assert.True(Reads(StringResources.ResourceManager.GetString(message)));
            // Every bad input keeps the user on the mandatory step.
            Assert.IsType<CreateAccountMandatoryPage>(_app.OnMain(() => _app.Phone.CurrentPage));
        }

        [Fact]
        public void MyAccount_ShowsTheNameTheMenuAndTheUnreadCounterWhileAnythingIsUnread()
        {
            var email = NewUser();
            SignInAndOpen(email);
            int unread;
            lock (_app.State)
                unread = StandInUser(email).Notifications.Count(n => !n.IsRead);
            // The test needs at least one unread notification, or the counter check could pass
            // trivially.
            Assert.True(unread > 0);

            var model = _app.OnMain(() => Model<MyAccountViewModel>());
            Assert.Equal(8, model.Items.Count);
            // Both the menu counter and the app-wide indicator must reflect the unread count
            // before the test goes on.
            Assert.True(_app.WaitFor(() => model.Items.Single(i => i.MenuItem == Models.MenuItem.MyAccountNotifications).Counter == unread && ((App)Application.Current).ShowMyAccountIndicator));
            Assert.True(Reads("profile)*"));

            // Marking everything read in State only affects the app after it loads data again.
            lock (_app.State)
                StandInUser(email).Notifications.ForEach(n => n.IsRead = true);
            // Running the retry command makes the model reload, after which no item may show a
            // counter and the indicator must be off.
            _app.OnMain(() => model.RetryApiRequestCommand.Execute(null));
            Assert.True(_app.WaitFor(() => model.Items.All(i => i.Counter == null) && !((App)Application.Current).ShowMyAccountIndicator));
        }

        [Fact]
        public void PersonalData_EditAndSave_ChangesTheStandInsUserAndTheHeader()
        {
            var email = NewUser();
            // Tapping the name opens personal data, then Edit opens the edit form.
            SignInAndOpen(email, "Tess Tester", "Edit");
            Shows<PersonalDataEditPage>();
            Type("Last name", "Testova");
            Type("ZIP code", "10000");
            // The edit form uses the same locality and city choosers as registration.
            ChooseCity<PersonalDataEditPage>("Southport County", "Bayview");
            Tap("Save");

            Shows<PersonalDataPage>();
            Assert.True(Reads("Testova"));
            var user = StandInUser(email);
            // FirstName is checked too, to show fields that were not edited stay as they were.
            Assert.Equal(("Testova", "10000", "Bayview", "Southport County", "Tess"), (user.LastName, user.ZipCode, user.City, user.Suburb, user.FirstName));
            _app.OnMain(() => _app.Phone.Back());
            Shows<MyAccountPage>();
            // The my-account header must show the new last name after going back.
            Assert.True(Reads("Tess Testova"));
        }

        [Theory]
        [InlineData("First name", "")]
        [InlineData("Email", "demo@tickets.example")]
        [InlineData("Email", "tess@tickets")]
        [InlineData("ZIP code", "123")]
        public void PersonalData_RefusedEdit_IsNotSaved(string field, string value)
        {
            var email = NewUser();
            SignInAndOpen(email, "Tess Tester", "Edit");
            Shows<PersonalDataEditPage>();
            Type("Last name", "Testova");
            // Each case changes one field to a refused value after a valid last-name change, so a
            // save would be visible in LastName.
            Type(field, value);
            Tap("Save");

            // A taken or malformed address is refused by the server's check, the rest by the form.
            Assert.True(_app.WaitFor(() => Model<PersonalDataEditViewModel>() is PersonalDataEditViewModel m && (m.IsEmailOccupied || !m.IsFormValid)));
            if (field == "ZIP code")
                Assert.True(Reads(string.Format(StringResources.PersonalData_ZipCodeInvalid, 5)));
            if (value == "demo@tickets.example")
                Assert.True(Reads(StringResources.CreateAccount_EmailOccupied));
            Assert.IsType<PersonalDataEditPage>(_app.OnMain(() => _app.Phone.CurrentPage));
            // "Testova" was typed but never saved.
            Assert.Equal("Tester", StandInUser(email).LastName);
        }

        [Fact]
        public void PersonalData_NewEmail_IsSavedAndSignsOut()
        {
            var email = NewUser();
            var newEmail = "new" + email;
            SignInAndOpen(email, "Tess Tester", "Edit");
            Shows<PersonalDataEditPage>();
            Type("Email", newEmail);
            Tap("Save");

            // Changing the email ends the session, so the app signs out and returns to the movies
            // page.
            Assert.True(_app.WaitFor(() => !LoggedIn && _app.Phone.CurrentPage is MoviesPage));
            // The old address is gone and the new one present, so the same user was renamed rather
            // than copied.
            Assert.Null(StandInUser(email));
            Assert.NotNull(StandInUser(newEmail));
            Assert.IsAssignableFrom<ITabBarModalContainerPage>(_app.OnMain(() => AccountTab));
        }

        [Fact]
        public void LogOut_AfterConfirming_ReturnsTheAccountTabToLogIn()
        {
            SignInAndOpen(NewUser());
            Tap("Log out");
            Assert.True(Reads(StringResources.MyAccount_LogoutConfirmation));
            // Declining the confirmation must keep the session.
            Tap(StringResources.Common_No);
            Assert.True(_app.OnMain(() => LoggedIn));

            Tap("Log out");
            Assert.True(Reads(StringResources.MyAccount_LogoutConfirmation));
            Tap(StringResources.Common_Yes);
            Assert.True(_app.WaitFor(() => !LoggedIn && _app.Phone.CurrentPage is MoviesPage));
            Assert.IsAssignableFrom<ITabBarModalContainerPage>(_app.OnMain(() => AccountTab));
            // Opening log-in again proves the profile tab leads to the log-in flow after sign-out.
            OpenLogIn();
        }

        [Fact]
        public void ChangePassword_SavesTheNewPassword()
        {
            var email = NewUser();
            SignInAndOpen(email, "Tess Tester", "Password");
            Shows<ChangePasswordPage>();
            Type("Current password", Password);
            Type("New password", "Better123");
            Type("Repeat new password", "Better123");
            Tap("Save");

            Shows<PersonalDataPage>();
            // Saving returns to personal data and State holds the new password.
            Assert.Equal("Better123", StandInUser(email).Password);
        }

        [Theory]
        [InlineData("Wrong1234", "Better123", "Better123", nameof(StringResources.ChangePassword_CurrentPasswordInvalid))]
        [InlineData(Password, "Better123", "Better124", nameof(StringResources.ChangePassword_PasswordsInvalid))]
        [InlineData(Password, "", "", nameof(StringResources.ChangePassword_NewPasswordIsEmpty))]
        [InlineData(Password, "Bet12", "Bet12", nameof(StringResources.ChangePassword_PasswordLengthInvalid))]
        [InlineData("", "Better123", "Better123", nameof(StringResources.ChangePassword_CurrentIsEmpty))]
        public void ChangePassword_RefusedInput_ShowsItsMessageAndKeepsThePassword(string current, string newPassword, string repeat, string message)
        {
            var email = NewUser();
            SignInAndOpen(email, "Tess Tester", "Password");
            Shows<ChangePasswordPage>();
            Type("Current password", current);
            Type("New password", newPassword);
            Type("Repeat new password", repeat);
            Tap("Save");

            Assert.True(Reads(StringResources.ResourceManager.GetString(message)));
            Assert.IsType<ChangePasswordPage>(_app.OnMain(() => _app.Phone.CurrentPage));
            // Whatever the refusal, the password in State stays the one NewUser set.
            Assert.Equal(Password, StandInUser(email).Password);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DeleteAccount_RemovesTheUserAndSignsOutOnlyWhenConfirmed(bool confirm)
        {
            var email = NewUser();
            SignInAndOpen(email, "Tess Tester", "Delete account");
            Shows<DeleteAccountPage>();
            // CONTINUE must be readable before it is tapped.
            Assert.True(Reads("[CONTINUE]"));
            Tap("CONTINUE");
            Assert.True(Reads(StringResources.DeleteAccount_ConfirmMessage));
            Tap(confirm ? StringResources.DeleteAccount_ConfirmOk : StringResources.DeleteAccount_ConfirmCancel);

            if (confirm)
            {
                Assert.True(_app.WaitFor(() => !LoggedIn && _app.Phone.CurrentPage is MoviesPage));
                Assert.Null(StandInUser(email));
                Assert.IsAssignableFrom<ITabBarModalContainerPage>(_app.OnMain(() => AccountTab));
            }
            else
            {
                // A short WaitFor that must time out: no sign-out may happen after cancelling.
                Assert.False(_app.WaitFor(() => !LoggedIn, 1));
                Assert.NotNull(StandInUser(email));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SessionExpiry_WhenTheTokenIsRefused_RefreshesOrSaysSoSignsOutAndResetsNavigation(bool refreshRefused)
        {
            var email = NewUser();
            SignInAndOpen(email, "Tess Tester");
            lock (_app.State)
            {
                var user = StandInUser(email);
                // Tokens are expired under the lock; when refreshRefused is set, the user's
                // refresh tokens are also removed, so the app cannot renew the session.
                _app.State.ExpireTokens(email);
                if (refreshRefused)
                {
                    // The keys are collected with ToList first so entries are not removed while
                    // the collection is being enumerated.
                    foreach (var refresh in _app.State.RefreshTokens.Where(t => t.Value == user).Select(t => t.Key).ToList())
                        _app.State.RefreshTokens.Remove(refresh);
                }
            }
            // Going back from personal data and opening the bonus card makes a request that meets
            // the expired token.
            _app.OnMain(() => _app.Phone.Back());
            Shows<MyAccountPage>();
            Tap("Bonus card");

            if (!refreshRefused)
            {
                // A token for this user that expires after State.Now shows the refresh succeeded
                // without asking the user.
                Assert.True(_app.WaitFor(() => { lock (_app.State) return _app.State.Tokens.Values.Any(t => t.User.Email == email && t.Expires > _app.State.Now); }));
                Assert.True(_app.OnMain(() => LoggedIn));
                Assert.DoesNotContain(_app.OnMain(() => _app.Phone.Read()), l => l.Contains(StringResources.Common_SessionExpiredMessage));
                return;
            }
            Assert.True(Reads(StringResources.Common_SessionExpiredMessage));
            Tap("OK");
            Assert.True(_app.WaitFor(() => !LoggedIn && _app.Phone.CurrentPage is MoviesPage));
            // After the session-expired message the navigation stack is reset to a single page.
            Assert.Equal(1, _app.OnMain(() => Application.Current.MainPage.Navigation.NavigationStack.Count));
            Assert.IsAssignableFrom<ITabBarModalContainerPage>(_app.OnMain(() => AccountTab));
        }
    }
}
