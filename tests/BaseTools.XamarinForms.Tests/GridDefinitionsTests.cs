/*
 * Checks the grid size parsers. The Rows and Columns markup extensions turn one string into row or
 * column definitions, and the same strings can also be set through attached properties or loaded
 * from XAML.
 */
using System;
using System.Linq;
using BaseTools.XamarinForms.UI.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xunit;

namespace BaseTools.XamarinForms.Tests
{
    public class GridDefinitionsTests
    {
        /// <summary>
        /// Sizes are split on "/" or ",", with surrounding spaces ignored. "auto" in any case gives
        /// Auto, "*" gives Star 1, "2*" or "1.5*" give Star with that factor, and a bare number
        /// gives an absolute size, e.g. "40" gives Absolute:40.
        /// </summary>
        [Theory]
        [InlineData("auto/*/2*/40", "Auto:1 Star:1 Star:2 Absolute:40")]
        [InlineData("Auto, *,1.5*", "Auto:1 Star:1 Star:1.5")]
        [InlineData("24/Auto/*/10", "Absolute:24 Auto:1 Star:1 Absolute:10")]
        public void RowsAndColumnsParseAutoStarsAndSizes(string source, string expected)
        {
            var rows = new RowsExtension { Source = source }.ProvideValue(null).Select(r => r.Height);
            var columns = new ColumnsExtension { Source = source }.ProvideValue(null).Select(c => c.Width);

            // Rows and columns must parse the same source the same way, compared here as
            // "Type:Value" pairs.
            Assert.Equal(expected, string.Join(" ", rows.Select(l => $"{l.GridUnitType}:{l.Value}")));
            Assert.Equal(expected, string.Join(" ", columns.Select(l => $"{l.GridUnitType}:{l.Value}")));
        }

        [Fact]
        public void AnUnknownSizeIsRejected()
        {
            // A token that is none of auto, star or number, such as "wide", throws FormatException
            // instead of being skipped.
            Assert.Throws<FormatException>(() => new RowsExtension { Source = "auto/wide" }.ProvideValue(null));
        }

        [Fact]
        public void AttachedAndXamlFormsFillTheGrid()
        {
            var grid = new Grid();
            RowsExtension.SetSource(grid, "auto/*");
            ColumnsExtension.SetSource(grid, "*/8/*");
            Assert.Equal(new[] { 2, 3 }, new[] { grid.RowDefinitions.Count, grid.ColumnDefinitions.Count });

            // The GridExtension setters replace the definitions set just above rather than
            // appending to them: the counts drop from 2 and 3 to 1 and 2.
            GridExtension.SetRows(grid, "*");
            GridExtension.SetColumns(grid, "*/auto");
            Assert.Equal(new[] { 1, 2 }, new[] { grid.RowDefinitions.Count, grid.ColumnDefinitions.Count });

            // TestPlatform.Init must run before LoadFromXaml, which needs Device.PlatformServices
            // to be set.
            TestPlatform.Init();
            // Columns use the markup-extension form with a positional argument, and rows use the
            // element form with Source; both must reach the grid.
            var loaded = new Grid().LoadFromXaml(@"<Grid xmlns=""http://xamarin.com/schemas/2014/forms""
                xmlns:extensions=""clr-namespace:BaseTools.XamarinForms.UI.Extensions;assembly=BaseTools.XamarinForms""
                ColumnDefinitions=""{extensions:Columns 'Auto/*/Auto'}"">
                <Grid.RowDefinitions><extensions:Rows Source=""auto/8/*""/></Grid.RowDefinitions>
            </Grid>");
            Assert.Equal(new[] { 3, 3 }, new[] { loaded.RowDefinitions.Count, loaded.ColumnDefinitions.Count });
            // The middle row "8" must arrive as an absolute height of 8.
            Assert.Equal(8, loaded.RowDefinitions[1].Height.Value);
        }
    }
}
