/*
 * A padded, word-wrapping gray label in the larger font. Text is copied into the label by the
 * change handler, not bound to it.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.ViewCells
{
    /// <summary>
    /// A row of explanatory text, wrapped over as many lines as it needs.
    /// </summary>
    public class DescriptionListItem : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(DescriptionListItem), null,
            propertyChanged: (bindable, oldValue, newValue) => ((DescriptionListItem)bindable)._label.Text = (string)newValue);

        private readonly Label _label = new Label { LineBreakMode = LineBreakMode.WordWrap };

        public DescriptionListItem()
        {
            // 16 on the left and right, 10 above and below, around the label.
            Padding = new Thickness(16, 10);
            _label.SetDynamicResource(Label.TextColorProperty, "LabelGrayColor");
            _label.SetDynamicResource(Label.FontSizeProperty, "LargerFontSize");
            Content = _label;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
