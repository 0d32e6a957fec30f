/*
 * Lays out a poster beside a column of labels, all bound by name to this view's own bindable
 * properties, so a page sets those properties and the inner views follow. The age rating has two
 * views bound to the same value, an image through a converter and a text label.
 * IsAgeRatingImageVisible shows one and, through negation, hides the other.
 */
using BaseTools.XamarinForms.UI.Converters;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// Poster beside the movie title, cinema, date and time, technologies and the age rating (as
    /// its image when IsAgeRatingImageVisible, else as text).
    /// </summary>
    public class MovieHeaderView : ContentView
    {
        public static readonly BindableProperty MoviePosterUrlProperty = BindableProperty.Create(nameof(MoviePosterUrl), typeof(string), typeof(MovieHeaderView), null);
        public static readonly BindableProperty MovieTitleProperty = BindableProperty.Create(nameof(MovieTitle), typeof(string), typeof(MovieHeaderView), null);
        public static readonly BindableProperty CinemaNameProperty = BindableProperty.Create(nameof(CinemaName), typeof(string), typeof(MovieHeaderView), null);
        public static readonly BindableProperty DateAndTimeProperty = BindableProperty.Create(nameof(DateAndTime), typeof(string), typeof(MovieHeaderView), null);
        public static readonly BindableProperty TechnologiesProperty = BindableProperty.Create(nameof(Technologies), typeof(string), typeof(MovieHeaderView), null);
        public static readonly BindableProperty AgeRatingProperty = BindableProperty.Create(nameof(AgeRating), typeof(string), typeof(MovieHeaderView), null);
        /// <summary>
        /// With the default false the rating shows as text and the image stays hidden.
        /// </summary>
        public static readonly BindableProperty IsAgeRatingImageVisibleProperty = BindableProperty.Create(nameof(IsAgeRatingImageVisible), typeof(bool), typeof(MovieHeaderView), false);

        public MovieHeaderView()
        {
            // Fixed poster size, aligned to the top so a tall detail column does not stretch it.
            var poster = new SimpleMoviePoster { WidthRequest = 66, HeightRequest = 96, VerticalOptions = LayoutOptions.Start };
            poster.SetBinding(Image.SourceProperty, new Binding(nameof(MoviePosterUrl), source: this));

            var ageImage = new Image { HorizontalOptions = LayoutOptions.Start, HeightRequest = 24 };
            // The converter turns the rating string into an image source.
            ageImage.SetBinding(Image.SourceProperty, new Binding(nameof(AgeRating), source: this, converter: new AgeRatingToImageSourceConverter()));
            ageImage.SetBinding(IsVisibleProperty, new Binding(nameof(IsAgeRatingImageVisible), source: this));
            var ageText = CreateLabel(nameof(AgeRating));
            // Negated from the same property as the image, so exactly one of the two rating views
            // is visible.
            ageText.SetBinding(IsVisibleProperty, new Binding(nameof(IsAgeRatingImageVisible), source: this, converter: new BooleanNegationConverter()));

            // The order is title, cinema, date and time, technologies, then the rating, with the
            // text and image rating never both shown.
            var details = new StackLayout
            {
                Spacing = 2,
                Children =
                {
                    CreateLabel(nameof(MovieTitle)), CreateLabel(nameof(CinemaName)), CreateLabel(nameof(DateAndTime)),
                    CreateLabel(nameof(Technologies)), ageText, ageImage
                }
            };
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 16, Children = { poster, details } };
        }

        public string MoviePosterUrl { get => (string)GetValue(MoviePosterUrlProperty); set => SetValue(MoviePosterUrlProperty, value); }
        public string MovieTitle { get => (string)GetValue(MovieTitleProperty); set => SetValue(MovieTitleProperty, value); }
        public string CinemaName { get => (string)GetValue(CinemaNameProperty); set => SetValue(CinemaNameProperty, value); }
        public string DateAndTime { get => (string)GetValue(DateAndTimeProperty); set => SetValue(DateAndTimeProperty, value); }
        public string Technologies { get => (string)GetValue(TechnologiesProperty); set => SetValue(TechnologiesProperty, value); }
        public string AgeRating { get => (string)GetValue(AgeRatingProperty); set => SetValue(AgeRatingProperty, value); }
        public bool IsAgeRatingImageVisible { get => (bool)GetValue(IsAgeRatingImageVisibleProperty); set => SetValue(IsAgeRatingImageVisibleProperty, value); }

        /// <summary>
        /// Binds to this view's property of the given name, not to the BindingContext.
        /// </summary>
        private Label CreateLabel(string propertyName)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding(propertyName, source: this));
            return label;
        }
    }
}
