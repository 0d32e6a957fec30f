/*
 * Stacks two labels vertically. Their texts bind to this view's own Title and Text properties, so
 * setting either property updates the matching label without any change callback.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// A caption (Title) above its value (Text).
    /// </summary>
    public class PersonalDataItemView : StackLayout
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(PersonalDataItemView), null);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(PersonalDataItemView), null);

        public PersonalDataItemView()
        {
            // A small gap keeps the caption visually attached to its value.
            Spacing = 2;
            var title = new Label();
            // The caption colour is a dynamic resource, so it follows theme changes. The value
            // label keeps the default colour.
            title.SetDynamicResource(Label.TextColorProperty, "LabelGrayColor");
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            var text = new Label();
            text.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            Children.Add(title);
            Children.Add(text);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
