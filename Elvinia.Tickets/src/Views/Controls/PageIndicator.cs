/*
 * Rebuilds a row of equal-width coloured boxes from scratch each time PagesCount or
 * CurrentPageIndex changes. It keeps no state beyond the grid's own columns and children.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// A bar of PagesCount segments of a multi-page flow; the segments up to CurrentPageIndex
    /// (zero-based) are highlighted.
    /// </summary>
    public class PageIndicator : Grid
    {
        public static readonly BindableProperty PagesCountProperty = BindableProperty.Create(nameof(PagesCount), typeof(int), typeof(PageIndicator), 0,
            propertyChanged: (b, o, n) => ((PageIndicator)b).UpdateSegments());

        public static readonly BindableProperty CurrentPageIndexProperty = BindableProperty.Create(nameof(CurrentPageIndex), typeof(int), typeof(PageIndicator), 0,
            propertyChanged: (b, o, n) => ((PageIndicator)b).UpdateSegments());

        public PageIndicator()
        {
            ColumnSpacing = 2;
        }

        public int PagesCount
        {
            get => (int)GetValue(PagesCountProperty);
            set => SetValue(PagesCountProperty, value);
        }

        public int CurrentPageIndex
        {
            get => (int)GetValue(CurrentPageIndexProperty);
            set => SetValue(CurrentPageIndexProperty, value);
        }

        private void UpdateSegments()
        {
            // Clearing both the children and the column definitions first keeps segments and
            // columns from piling up over repeated updates.
            Children.Clear();
            ColumnDefinitions.Clear();
            // A PagesCount of zero or less leaves the grid empty.
            for (var i = 0; i < PagesCount; i++)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                var segment = new BoxView();
                // The colours are dynamic resources, so they follow theme changes. With PagesCount
                // 4 and CurrentPageIndex 1, segments 0 and 1 take MainRedColor and segments 2 and
                // 3 take GrayColor. A negative index leaves every segment gray, and an index of 3
                // or more makes all four red.
                segment.SetDynamicResource(BoxView.ColorProperty, i <= CurrentPageIndex ? "MainRedColor" : "GrayColor");
                Children.Add(segment, i, 0);
            }
        }
    }
}
