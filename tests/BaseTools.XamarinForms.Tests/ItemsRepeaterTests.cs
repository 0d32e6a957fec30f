/*
 * Checks that ItemsRepeater builds one child view per item from its template into ItemsLayout and
 * keeps those children in step with an observable source. Shown reads the children back as
 * comma-joined Label texts, so every template here must yield a Label as the child.
 */
using System.Collections.ObjectModel;
using System.Linq;
using BaseTools.XamarinForms.UI.Controls;
using Xamarin.Forms;
using Xunit;

namespace BaseTools.XamarinForms.Tests
{
    public class ItemsRepeaterTests
    {
        private static string Shown(ItemsRepeater repeater) => string.Join(",", repeater.ItemsLayout.Children.Select(v => ((Label)v).Text));

        private static DataTemplate LabelTemplate() => new DataTemplate(() =>
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, ".");
            return label;
        });

        [Fact]
        public void ChildrenFollowTheBoundCollection()
        {
            var items = new ObservableCollection<string> { "a", "b" };
            var repeater = new ItemsRepeater { ItemTemplate = LabelTemplate(), ItemsSource = items };
            Assert.Equal("a,b", Shown(repeater));

            // Insert at index 1 gives a,c,b, then Add gives a,c,b,d.
            items.Insert(1, "c");
            items.Add("d");
            Assert.Equal("a,c,b,d", Shown(repeater));

            // RemoveAt(0) gives c,b,d, the replace gives e,b,d and Move(0,2) gives b,d,e, so
            // replace and move changes must be applied too.
            items.RemoveAt(0);
            items[0] = "e";
            items.Move(0, 2);
            Assert.Equal("b,d,e", Shown(repeater));

            items.Clear();
            Assert.Equal("", Shown(repeater));

            var other = new ObservableCollection<string> { "x" };
            // After a new source is set, changes to the old collection must be ignored, so
            // "ignored" never appears.
            repeater.ItemsSource = other;
            items.Add("ignored");
            other.Add("y");
            Assert.Equal("x,y", Shown(repeater));
        }

        [Fact]
        public void ATypeSelectorPicksTheTemplatePerItemAndTheLayoutCanBeReplaced()
        {
            var selector = new TypeTemplateSelector();
            selector.Mappings.Add(new TemplateMapping("String", LabelTemplate()));
            // The int template returns a ViewCell; the repeater must add its View, since Shown
            // casts every child to Label.
            selector.Mappings.Add(new TemplateMapping(typeof(int), new DataTemplate(() => new ViewCell { View = new Label { Text = "number" } })));
            var repeater = new ItemsRepeater { ItemTemplate = selector, ItemsSource = new object[] { "a", 5 } };

            // The layout is swapped after the items exist; the new layout becomes Content and must
            // be refilled with both items.
            repeater.ItemsLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

            Assert.Same(repeater.ItemsLayout, repeater.Content);
            Assert.Equal("a,number", Shown(repeater));
        }
    }
}
