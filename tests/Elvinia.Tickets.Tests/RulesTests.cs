/*
 * Checks the app's rule helpers with fixed inputs: email and password validation, password
 * generation, singular and plural text, and when a session can still be booked. Each test builds
 * its own inputs and calls static helpers or a fresh object, so no test depends on another or on
 * shared state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Xunit;

namespace Elvinia.Tickets.Tests
{
    public class RulesTests
    {
        [Theory]
        [InlineData("ana@tickets.example", true)]
        [InlineData("ana.berisha+1@mail.co", true)]
        [InlineData("ana@tickets", false)]
        [InlineData("ana tickets@example.com", false)]
        [InlineData("", false)]
        public void Email_IsValidatedByItsShape(string email, bool isValid)
        {
            // The rows reject an address whose domain has no dot, one with a space, and the empty
            // string.
            Assert.Equal(isValid, ValidationHelper.IsEmailValid(email));
        }

        [Fact]
        public void Password_NeedsLengthALetterAndADigit()
        {
            // Six characters fail the length check and eight pass; the letter-and-digit rule is a
            // separate check, so all-letter and all-digit strings fail it.
            Assert.False(ValidationHelper.IsPasswordLengthValid("abc123"));
            Assert.True(ValidationHelper.IsPasswordLengthValid("abcd1234"));
            Assert.False(ValidationHelper.IsValidPassword("abcdefgh"));
            Assert.False(ValidationHelper.IsValidPassword("12345678"));
            Assert.True(ValidationHelper.IsValidPassword("abcd1234"));

            var generated = Password.Generate(12, 4);
            Assert.Equal(12, generated.Length);
            // Generate's second argument sets the count of non-alphanumeric characters, and the
            // result must still pass both password checks.
            Assert.Equal(4, generated.Count(c => !char.IsLetterOrDigit(c)));
            Assert.True(ValidationHelper.IsPasswordLengthValid(generated) && ValidationHelper.IsValidPassword(generated));
        }

        [Fact]
        public void Pluralizator_UsesTheSingularForOneOnly()
        {
            var pluralizator = new Pluralizator("{0} ticket", "{0} tickets");
            Assert.Equal("1 ticket", pluralizator.CreateStringFromValue(1));
            Assert.Equal("0 tickets", pluralizator.CreateStringFromValue(0));
            Assert.Equal("3 tickets", pluralizator.CreateStringFromValue(3));
        }

        [Fact]
        public void BookingWindow_ClosesBeforeTheShowAndForDeskOnlySessions()
        {
            // The expected range reads 1200 as seconds: a show two hours away stops taking
            // bookings 20 minutes earlier, which leaves 100 minutes, slightly less once the helper
            // runs.
            var restrictions = new Restrictions { RedSessionTTL = 1200 };
            var open = new Session { ShowTime = DateTimeOffset.Now.AddHours(2), Restrictions = restrictions };
            var closing = new Session { ShowTime = DateTimeOffset.Now.AddMinutes(10), Restrictions = restrictions };
            var deskOnly = new Session { ShowTime = DateTimeOffset.Now.AddHours(2), Restrictions = restrictions, Status = "red" };

            Assert.True(SessionHelper.CanBookSeats(open));
            Assert.InRange(SessionHelper.GetTimeRemainingToBookSession(open), TimeSpan.FromMinutes(99), TimeSpan.FromMinutes(100));
            // Ten minutes before the show is already inside the 20-minute cutoff, while the
            // desk-only session is refused by its status despite its open show time.
            Assert.False(SessionHelper.CanBookSeats(closing));
            Assert.False(SessionHelper.CanBookSeats(deskOnly));
        }
    }
}
