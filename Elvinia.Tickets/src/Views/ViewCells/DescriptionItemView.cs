/*
 * A two-column grid: a gray, wrapping title in the star column and the value in the auto column,
 * with a separator overlaid at the bottom of the same row. Every property reaches the labels or
 * the separator through its change handler rather than a binding. UpdateTextMargin runs once in
 * the constructor so that the default margin takes effect before any change.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.ViewCells
{
    /// <summary>
    /// Title on the left and its Description (the value) on the right, the texts set off by
    /// TextMargin, with a separator line below unless HasSeparator is false.
    /// </summary>
    public class DescriptionItemView : Grid
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(DescriptionItemView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((DescriptionItemView)bindable)._title.Text = (string)newValue);

        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(DescriptionItemView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((DescriptionItemView)bindable)._description.Text = (string)newValue);

        /// <summary>
        /// The default puts 8 above and below each label and nothing at the sides. A new Thickness
        /// replaces the margin on both labels at once.
        /// </summary>
        public static readonly BindableProperty TextMarginProperty = BindableProperty.Create(nameof(TextMargin), typeof(Thickness), typeof(DescriptionItemView), new Thickness(0, 8),
            propertyChanged: (bindable, oldValue, newValue) => ((DescriptionItemView)bindable).UpdateTextMargin());

        /// <summary>
        /// The handler only switches the separator's visibility, so the row keeps the same height
        /// with or without it.
        /// </summary>
        public static readonly BindableProperty HasSeparatorProperty = BindableProperty.Create(nameof(HasSeparator), typeof(bool), typeof(DescriptionItemView), true,
            propertyChanged: (bindable, oldValue, newValue) => ((DescriptionItemView)bindable)._separator.IsVisible = (bool)newValue);

        private readonly Label _title = new Label { VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.WordWrap };
        /// <summary>
        /// No line break mode is set, so a long value keeps the default behaviour while taking its
        /// width from the auto column first.
        /// </summary>
        private readonly Label _description = new Label { VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.End };
        private readonly BoxView _separator = new BoxView { HeightRequest = 1, VerticalOptions = LayoutOptions.End };

        public DescriptionItemView()
        {
            Padding = new Thickness(16, 0);
            ColumnSpacing = 16;
            RowSpacing = 0;
            // The title takes only the width left over by the value, so it is the title that wraps
            // when space runs short.
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _title.SetDynamicResource(Label.FontSizeProperty, "LargerFontSize");
            _title.SetDynamicResource(Label.TextColorProperty, "LabelGrayColor");
            _description.SetDynamicResource(Label.FontSizeProperty, "LargerFontSize");
            _description.SetDynamicResource(Label.FontFamilyProperty, "MainFontMedium");
            _separator.SetDynamicResource(BoxView.ColorProperty, "ListSeparatorColor");
            Children.Add(_title, 0, 0);
            Children.Add(_description, 1, 0);
            // The separator spans both columns of row 0 and is pinned to the bottom by End. The
            // row's 16 side padding is not cancelled, so the line is inset on both sides.
            Children.Add(_separator, 0, 2, 0, 1);
            // Needed because the TextMargin handler does not run for the default value.
            UpdateTextMargin();
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        public Thickness TextMargin
        {
            get => (Thickness)GetValue(TextMarginProperty);
            set => SetValue(TextMarginProperty, value);
        }

        public bool HasSeparator
        {
            get => (bool)GetValue(HasSeparatorProperty);
            set => SetValue(HasSeparatorProperty, value);
        }

        private void UpdateTextMargin()
        {
            _title.Margin = TextMargin;
            _description.Margin = TextMargin;
        }
    }
}
