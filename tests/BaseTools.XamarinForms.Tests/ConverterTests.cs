/*
 * Checks three value converters by calling Convert directly with the target type, parameter and
 * culture a binding would pass. Each test builds a fresh converter, so mappings or custom true and
 * false values set in one test don't carry into the next.
 */
using System.Collections.Generic;
using System.Globalization;
using BaseTools.XamarinForms.UI.Converters;
using Xamarin.Forms;
using Xunit;

namespace BaseTools.XamarinForms.Tests
{
    public class ConverterTests
    {
        [Fact]
        public void KeyValueConverterMatchesKeysThenFallsBackToTheDefaultMapping()
        {
            var converter = new KeyValueConverter();
            // The keys mix a bool, the string "True" and the string "Tablet"; the asserts below
            // require the string keys to match the bool true and the enum value
            // TargetIdiom.Tablet.
            converter.Mappings.Add(new ConverterMapping { Key = false, Value = "0.3" });
            converter.Mappings.Add(new ConverterMapping { Key = "True", Value = "1" });
            converter.Mappings.Add(new ConverterMapping { Key = "Tablet", Value = "wide" });

            Assert.Equal("0.3", converter.Convert(false, typeof(double), null, null));
            Assert.Equal("1", converter.Convert(true, typeof(double), null, null));
            Assert.Equal("wide", converter.Convert(TargetIdiom.Tablet, typeof(string), null, null));
            // Without a default mapping, an unmatched value gives null.
            Assert.Null(converter.Convert(TargetIdiom.Phone, typeof(string), null, null));

            // Once a mapping with IsDefault is present, it catches both an unmatched enum value
            // and a null input.
            converter.Mappings.Add(new ConverterMapping { IsDefault = true, Value = "other" });
            Assert.Equal("other", converter.Convert(TargetIdiom.Phone, typeof(string), null, null));
            Assert.Equal("other", converter.Convert(null, typeof(string), null, null));
        }

        /// <summary>
        /// The cases fix what counts as having a value: null, the empty string, false and 0 don't;
        /// a non-empty string, true and 12.5 do.
        /// </summary>
        [Theory]
        [InlineData(null, false)]
        [InlineData("", false)]
        [InlineData("url", true)]
        [InlineData(false, false)]
        [InlineData(true, true)]
        [InlineData(0, false)]
        [InlineData(12.5, true)]
        public void HasValueConverterTellsWhetherThereIsAValue(object value, bool expected)
        {
            Assert.Equal(expected, new HasValueConverter().Convert(value, typeof(bool), null, null));
            // The parameter "invert" flips the bool result in every case.
            Assert.Equal(!expected, new HasValueConverter().Convert(value, typeof(bool), "invert", null));
        }

        [Fact]
        public void HasValueConverterCountsItemsAndGivesItsOwnValues()
        {
            // With TrueValue and FalseValue set, those strings come back instead of bools.
            // Collections count by their items, so an empty list gives "0" and a one-item list
            // gives "1", or "0" when inverted.
            var converter = new HasValueConverter { TrueValue = "1", FalseValue = "0" };

            Assert.Equal("0", converter.Convert(new List<int>(), typeof(double), null, null));
            Assert.Equal("1", converter.Convert(new List<int> { 1 }, typeof(double), null, null));
            Assert.Equal("0", converter.Convert(new List<int> { 1 }, typeof(double), "invert", null));
        }

        [Fact]
        public void TextCapitalizationUsesTheGivenCulture()
        {
            var converter = new TextCapitalizationConverter();

            Assert.Equal("MOVIE NAME", converter.Convert("Movie name", typeof(string), null, CultureInfo.InvariantCulture));
            // This case shows the culture argument is used: Turkish upper-cases "i" to the dotted
            // "İ", where the invariant culture gives "I".
            Assert.Equal("İSTANBUL", converter.Convert("istanbul", typeof(string), null, new CultureInfo("tr-TR")));
            // A null input gives null rather than an empty string.
            Assert.Null(converter.Convert(null, typeof(string), null, CultureInfo.InvariantCulture));
        }
    }
}
