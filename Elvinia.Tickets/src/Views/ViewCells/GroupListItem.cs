/*
 * A padded heading label whose look comes from dynamic resources (red, bold and small). Text is
 * copied in by its change handler rather than bound.
 */
using BaseTools.XamarinForms.UI.Extensions;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.ViewCells
{
    /// <summary>
    /// The heading row of a list group, showing Text.
    /// </summary>
    public class GroupListItem : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(GroupListItem), null,
            propertyChanged: (bindable, oldValue, newValue) => ((GroupListItem)bindable)._label.Text = (string)newValue);

        private readonly Label _label = new Label { VerticalOptions = LayoutOptions.Center };

        public GroupListItem()
        {
            // The top padding is larger than the bottom (12 against 8), so the heading sits closer
            // to the rows below it.
            Padding = new Thickness(16, 12, 16, 8);
            _label.SetDynamicResource(Label.TextColorProperty, "MainRedColor");
            _label.SetDynamicResource(Label.FontFamilyProperty, "MainFontBold");
            _label.SetDynamicResource(Label.FontSizeProperty, "SmallerFontSize");
            // Sets the letter spacing through LabelExtension, an attached property from BaseTools,
            // because it is set in code here rather than through the label itself.
            LabelExtension.SetLetterSpacing(_label, 1.5);
            Content = _label;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
