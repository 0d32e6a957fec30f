/*
 * A rounded, shadowed card with a header grid (poster, tappable details, share icon) above a stack
 * of session rows. Header bindings are paths relative to a MovieSessionItemViewModel. The session
 * rows cannot come from a binding: OnBindingContextChanged clears them and builds one
 * SessionItemViewCell per entry of Sessions, each with its own session as context.
 */
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.Views.Controls;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.ViewCells
{
    /// <summary>
    /// A movie's block in a cinema's programme (MovieSessionItemViewModel): poster, title,
    /// duration, genres and rating (a tap opens the movie), a share button, and one
    /// SessionItemViewCell row per session. The rows are rebuilt when the binding context changes.
    /// </summary>
    public class MovieSessionItemViewCell : Frame
    {
        /// <summary>
        /// Refilled only in OnBindingContextChanged; a later change to the Sessions collection
        /// itself does not reach it.
        /// </summary>
        private readonly StackLayout _sessionsList = new StackLayout { Spacing = 0 };

        public MovieSessionItemViewCell()
        {
            Padding = new Thickness(14, 12);
            CornerRadius = 8;
            HasShadow = true;
            SetDynamicResource(BackgroundColorProperty, "GrayLightColor");

            var poster = new ExtendedCachedImage { WidthRequest = 44, HeightRequest = 64, Aspect = Aspect.AspectFill };
            poster.SetBinding(ExtendedCachedImage.ImageSourceProperty, nameof(MovieSessionItemViewModel.PosterUrl));

            var title = CreateLabel(nameof(MovieSessionItemViewModel.MovieTitle), "LargerFontSize", "MainRedColor");
            title.SetDynamicResource(Label.FontFamilyProperty, "MainFontBold");
            // The rating line uses the format "{0:0.#}/10", so 8.0 shows as "8/10" and 7.4 as
            // "7.4/10"; the other lines show their values unformatted.
            var details = new StackLayout
            {
                Spacing = 2,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    title,
                    CreateLabel(nameof(MovieSessionItemViewModel.Duration), "SmallerFontSize", "LabelGrayColor"),
                    CreateLabel(nameof(MovieSessionItemViewModel.Genres), "SmallerFontSize", "LabelGrayColor"),
                    CreateLabel(nameof(MovieSessionItemViewModel.Rating), "SmallerFontSize", "MainTextColor", "{0:0.#}/10")
                }
            };
            // The details tap has no parameter binding, so ViewMovieDetailsCommand receives null.
            var detailsTap = new TapGestureRecognizer();
            detailsTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(MovieSessionItemViewModel.ViewMovieDetailsCommand));
            details.GestureRecognizers.Add(detailsTap);

            var share = new Image { Source = "ic_share.png", WidthRequest = 24, HeightRequest = 24, VerticalOptions = LayoutOptions.Start };
            // The parameter is the share image itself, set once and not bound, so the command
            // receives the tapped view.
            var shareTap = new TapGestureRecognizer { CommandParameter = share };
            shareTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(MovieSessionItemViewModel.ShareCommand));
            share.GestureRecognizers.Add(shareTap);

            var header = new Grid { ColumnSpacing = 10 };
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.Children.Add(poster, 0, 0);
            header.Children.Add(details, 1, 0);
            header.Children.Add(share, 2, 0);

            // The 4 spacing separates the header from the session list; the session rows
            // themselves have no spacing between them.
            Content = new StackLayout { Spacing = 4, Children = { header, _sessionsList } };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Clearing first means rows from an earlier context never stay behind, for example
            // when the card is reused for another movie.
            _sessionsList.Children.Clear();
            // A null context, or one that is not a MovieSessionItemViewModel, leaves the list
            // empty.
            var sessions = (BindingContext as MovieSessionItemViewModel)?.Sessions;
            if (sessions != null)
            {
                foreach (var session in sessions)
                {
                    // An explicitly set context is not replaced by the inherited one, so each row
                    // stays bound to its session rather than to the movie.
                    _sessionsList.Children.Add(new SessionItemViewCell { BindingContext = session });
                }
            }
        }

        private static Label CreateLabel(string path, string fontSizeKey, string colorKey, string stringFormat = null)
        {
            var label = new Label { LineBreakMode = LineBreakMode.TailTruncation };
            // A null stringFormat leaves the bound value unformatted.
            label.SetBinding(Label.TextProperty, path, stringFormat: stringFormat);
            label.SetDynamicResource(Label.FontSizeProperty, fontSizeKey);
            label.SetDynamicResource(Label.TextColorProperty, colorKey);
            return label;
        }
    }
}
