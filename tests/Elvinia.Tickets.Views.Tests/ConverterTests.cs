/*
 * Checks the converters used by views: price formatting through the shared currency format,
 * singular and plural texts taken from resources, the placeholder for empty text, and date
 * display. Each converter is called directly through Convert with no culture argument. For that
 * reason the constructor sets the thread's cultures to invariant, which keeps separators and date
 * order stable. Prices depend on CurrencyFormatter.Instance, a shared singleton, so the test that
 * reads its format also sets it.
 */
using System;
using System.Globalization;
using Elvinia.Tickets.Converters;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Resources;
using Xunit;

namespace Elvinia.Tickets.Views.Tests
{
    public class ConverterTests
    {
        public ConverterTests()
        {
            // xUnit creates a new instance for each test, so this runs before every test.
            // Invariant culture gives '.' decimals, ',' group separators and month/day/year dates.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void Prices_AreFormattedByTheCurrencyFormat_CentsDividedByAHundred()
        {
            // The format puts the amount at index 1 and the currency code at index 0.
            CurrencyFormatter.Instance.SetCurrencyFormat("{1:###,##0.00} {0}", "EUR");

            Assert.Equal("12.50 EUR", new CentsPriceConverter().Convert(1250, typeof(string), null, null));
            // 123405 cents is 1234.05, and the format's comma groups the thousands.
            Assert.Equal("1,234.05 EUR", new CentsPriceConverter().Convert(123405, typeof(string), null, null));
            // PriceConverter takes whole units as double, int or decimal; only CentsPriceConverter
            // divides by a hundred.
            Assert.Equal("12.50 EUR", new PriceConverter().Convert(12.5, typeof(string), null, null));
            Assert.Equal("7.00 EUR", new PriceConverter().Convert(7, typeof(string), null, null));
            Assert.Equal("3.25 EUR", new PriceConverter().Convert(3.25m, typeof(string), null, null));
            Assert.Equal(string.Empty, new PriceConverter().Convert(null, typeof(string), null, null));
            Assert.Equal(string.Empty, new CentsPriceConverter().Convert(null, typeof(string), null, null));
        }

        [Fact]
        public void Pluralization_UsesTheSingularTextForOneAndThePluralOtherwise()
        {
            // The two forms are resource key names. The converter looks them up in StringResources
            // and formats the chosen one with the count, and zero takes the plural.
            var converter = new PluralizationConverter { SingularForm = "MyTickets_TicketsBoughtCountSingluar", PluralForm = "MyTickets_TicketsBoughtCountPlural" };

            Assert.Equal(string.Format(StringResources.MyTickets_TicketsBoughtCountSingluar, 1), converter.Convert(1, typeof(string), null, null));
            Assert.Equal(string.Format(StringResources.MyTickets_TicketsBoughtCountPlural, 3), converter.Convert(3, typeof(string), null, null));
            Assert.Equal(string.Format(StringResources.MyTickets_TicketsBoughtCountPlural, 0), converter.Convert(0, typeof(string), null, null));
            Assert.Contains("3", (string)converter.Convert(3, typeof(string), null, null));

            var seats = new PluralizationConverter { SingularForm = "TicketDetails_SeatPlaceSingular", PluralForm = "TicketDetails_SeatPlacePlural", IsUppercase = true };
            // With IsUppercase the chosen text is upper-cased invariantly. The inequality check
            // below confirms the two resources differ, so picking the wrong one cannot pass.
            Assert.Equal(StringResources.TicketDetails_SeatPlaceSingular.ToUpperInvariant(), seats.Convert(1, typeof(string), null, null));
            Assert.Equal(StringResources.TicketDetails_SeatPlacePlural.ToUpperInvariant(), seats.Convert(2, typeof(string), null, null));
            Assert.NotEqual(seats.Convert(1, typeof(string), null, null), seats.Convert(2, typeof(string), null, null));
        }

        [Theory]
        [InlineData(null, "-")]
        [InlineData("", "-")]
        [InlineData("   ", "-")]
        [InlineData("Tirana", "Tirana")]
        public void EmptyText_ShowsThePlaceholder(string value, string expected)
        {
            Assert.Equal(expected, new EmptyStringPlaceholderConverter().Convert(value, typeof(string), null, null));
            // A parameter replaces the default dash. For "   " the expected value is "-", which
            // differs from the input, so "n/a" is expected; "Tirana" passes through unchanged.
            Assert.Equal(value == expected ? value : "n/a", new EmptyStringPlaceholderConverter().Convert(value, typeof(string), "n/a", null));
        }

        [Fact]
        public void Dates_UseTheShortDateFormatAndTheWordsForTodayAndTomorrow()
        {
            var converter = new DateConverter();
            var date = new DateTime(2020, 3, 5, 18, 30, 0);

            Assert.Equal("03/05/2020", converter.Convert(date, typeof(string), null, null));
            // The +1 hour offset does not change the displayed date.
            Assert.Equal("03/05/2020", converter.Convert(new DateTimeOffset(date, TimeSpan.FromHours(1)), typeof(string), null, null));
            // A string parameter works as a custom format, and a nullable DateTime is accepted.
            Assert.Equal("2020-03-05", converter.Convert((DateTime?)date, typeof(string), "yyyy-MM-dd", null));
            // Today and tomorrow are shown as words instead of a date.
            Assert.Equal(StringResources.Today, converter.Convert(DateTime.Now, typeof(string), null, null));
            Assert.Equal(StringResources.Tomorrow, converter.Convert(DateTime.Today.AddDays(1), typeof(string), null, null));
            Assert.Equal(string.Empty, converter.Convert(null, typeof(string), null, null));
        }
    }
}
