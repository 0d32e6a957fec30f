/*
 * Turns compact size strings into Grid row and column definitions for XAML. Parse splits the text
 * on '/' or ',' and sends each token to ParseLength, which gives Auto, a weighted star or an
 * absolute length; ParseNumber rejects any other token. CreateRows and CreateColumns wrap these
 * lengths in new definition collections. Two kinds of front end call them: the Rows and Columns
 * markup extensions, whose Source also works as an attached property on a Grid, and
 * GridExtension's attached Rows and Columns. Both replace the grid's definitions each time the
 * string changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BaseTools.XamarinForms.UI.Extensions
{
    /// <summary>
    /// Reads grid sizes written as "auto/*/2*/40" (or with commas): auto, a star with an optional
    /// weight, or an absolute size.
    /// </summary>
    internal static class GridDefinitions
    {
        public static IEnumerable<GridLength> Parse(string source)
        {
            // Null, empty or blank text gives no lengths, so clearing Source leaves a Grid with
            // empty definitions instead of throwing.
            if (string.IsNullOrWhiteSpace(source))
            {
                return Enumerable.Empty<GridLength>();
            }

            return source.Split(new[] { '/', ',' }).Select(ParseLength).ToList();
        }

        public static RowDefinitionCollection CreateRows(string source)
        {
            var rows = new RowDefinitionCollection();
            foreach (var length in Parse(source))
            {
                rows.Add(new RowDefinition { Height = length });
            }

            return rows;
        }

        public static ColumnDefinitionCollection CreateColumns(string source)
        {
            var columns = new ColumnDefinitionCollection();
            foreach (var length in Parse(source))
            {
                columns.Add(new ColumnDefinition { Width = length });
            }

            return columns;
        }

        private static GridLength ParseLength(string token)
        {
            // Spaces around a token are allowed, so ' 2* ' and 'Auto' both parse.
            var text = token.Trim();
            if (string.Equals(text, "auto", StringComparison.OrdinalIgnoreCase))
            {
                return GridLength.Auto;
            }

            if (text.EndsWith("*"))
            {
                // The weight is the text before the star: '*' gives 1, '2*' gives 2 and '0.5 *'
                // gives 0.5.
                var weight = text.Substring(0, text.Length - 1).Trim();
                return new GridLength(weight.Length == 0 ? 1 : ParseNumber(weight, token), GridUnitType.Star);
            }

            return new GridLength(ParseNumber(text, token), GridUnitType.Absolute);
        }

        private static double ParseNumber(string text, string token)
        {
            // Invariant culture makes '1.5' parse the same under any device culture.
            // NumberStyles.Float also accepts exponents, so '1e2' gives 100. Negative values and
            // text like 'abc' fall through to the exception.
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) && value >= 0)
            {
                return value;
            }

            // The message quotes the untrimmed token, so the bad part of a longer string can be
            // found.
            throw new FormatException($"'{token}' is not a grid size (auto, *, N* or a number).");
        }
    }

    /// <summary>
    /// {Rows Source='auto/*'} gives a RowDefinitionCollection; RowsExtension.Source set on a Grid
    /// fills its RowDefinitions. Source is one bindable property for both uses, so that XAML can
    /// set it on the extension as well as attach it to a Grid.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class RowsExtension : BindableObject, IMarkupExtension<RowDefinitionCollection>
    {
        /// <summary>
        /// Source is attached so it can also be set on a Grid. On any other bindable, including the
        /// extension object itself, the callback does nothing and the string is only stored for
        /// ProvideValue.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.CreateAttached(nameof(Source), typeof(string), typeof(RowsExtension), null,
            propertyChanged: (b, o, n) =>
            {
                if (b is Grid grid)
                {
                    // A new collection replaces the grid's definitions, so earlier rows are
                    // dropped, not merged.
                    grid.RowDefinitions = GridDefinitions.CreateRows((string)n);
                }
            });

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public static string GetSource(BindableObject grid) => (string)grid.GetValue(SourceProperty);

        public static void SetSource(BindableObject grid, string value) => grid.SetValue(SourceProperty, value);

        /// <summary>
        /// Source is read when XAML asks for the value, and each call builds a fresh collection, so
        /// no two grids share one instance.
        /// </summary>
        public RowDefinitionCollection ProvideValue(IServiceProvider serviceProvider) => GridDefinitions.CreateRows(Source);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    /// <summary>
    /// {Columns Source='*/auto'} gives a ColumnDefinitionCollection; ColumnsExtension.Source set on
    /// a Grid fills its ColumnDefinitions.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ColumnsExtension : BindableObject, IMarkupExtension<ColumnDefinitionCollection>
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.CreateAttached(nameof(Source), typeof(string), typeof(ColumnsExtension), null,
            propertyChanged: (b, o, n) =>
            {
                if (b is Grid grid)
                {
                    // As with rows, the previous column definitions are replaced as a whole.
                    grid.ColumnDefinitions = GridDefinitions.CreateColumns((string)n);
                }
            });

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public static string GetSource(BindableObject grid) => (string)grid.GetValue(SourceProperty);

        public static void SetSource(BindableObject grid, string value) => grid.SetValue(SourceProperty, value);

        /// <summary>
        /// Source is read when XAML asks for the value, and each call builds a fresh collection.
        /// </summary>
        public ColumnDefinitionCollection ProvideValue(IServiceProvider serviceProvider) => GridDefinitions.CreateColumns(Source);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    /// <summary>
    /// GridExtension.Rows / GridExtension.Columns on a Grid fill its definitions from the same
    /// strings.
    /// </summary>
    public static class GridExtension
    {
        /// <summary>
        /// The callback casts the bindable straight to Grid, so this property is meant only for
        /// Grid elements. Null or blank text clears the rows.
        /// </summary>
        public static readonly BindableProperty RowsProperty = BindableProperty.CreateAttached("Rows", typeof(string), typeof(GridExtension), null,
            propertyChanged: (b, o, n) => ((Grid)b).RowDefinitions = GridDefinitions.CreateRows((string)n));

        /// <summary>
        /// The callback works like Rows but fills ColumnDefinitions, and it is also meant only for
        /// Grid elements.
        /// </summary>
        public static readonly BindableProperty ColumnsProperty = BindableProperty.CreateAttached("Columns", typeof(string), typeof(GridExtension), null,
            propertyChanged: (b, o, n) => ((Grid)b).ColumnDefinitions = GridDefinitions.CreateColumns((string)n));

        public static string GetRows(BindableObject grid) => (string)grid.GetValue(RowsProperty);

        public static void SetRows(BindableObject grid, string value) => grid.SetValue(RowsProperty, value);

        public static string GetColumns(BindableObject grid) => (string)grid.GetValue(ColumnsProperty);

        public static void SetColumns(BindableObject grid, string value) => grid.SetValue(ColumnsProperty, value);
    }
}
