/*
 * Builds a two-column row: the poster in an auto column and the title above the presale note in a
 * star column. Every binding is a path relative to the BindingContext, named after the members of
 * EventMovieViewModel, so the row shows nothing until a context of that shape is set.
 */
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.Views.Controls;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.ViewCells
{
    /// <summary>
    /// A movie of an event (EventMovieViewModel): poster, title and, while the presale has not
    /// begun, a note saying so; a tap runs OpenMovieCommand with the movie.
    /// </summary>
    public class EventMovieView : Grid
    {
        public EventMovieView()
        {
            Padding = new Thickness(16, 8);
            ColumnSpacing = 12;
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // AspectFill fills the fixed 44x64 box and crops whatever falls outside it.
            var poster = new ExtendedCachedImage { WidthRequest = 44, HeightRequest = 64, Aspect = Aspect.AspectFill };
            poster.SetBinding(ExtendedCachedImage.ImageSourceProperty, nameof(EventMovieViewModel.PosterImage));

            var title = new Label { LineBreakMode = LineBreakMode.WordWrap };
            title.SetBinding(Label.TextProperty, nameof(EventMovieViewModel.Title));
            title.SetDynamicResource(Label.FontSizeProperty, "HugeFontSize");

            // The note's text is fixed; only its visibility follows IsPresellingSoon.
            var presale = new Label { Text = StringResources.PresellingSoon };
            presale.SetBinding(IsVisibleProperty, nameof(EventMovieViewModel.IsPresellingSoon));
            presale.SetDynamicResource(Label.FontSizeProperty, "SmallerFontSize");
            presale.SetDynamicResource(Label.TextColorProperty, "MainRedColor");

            Children.Add(poster, 0, 0);
            Children.Add(new StackLayout { VerticalOptions = LayoutOptions.Center, Spacing = 4, Children = { title, presale } }, 1, 0);

            var tap = new TapGestureRecognizer();
            // Both the command and its parameter come from the BindingContext, so the command
            // receives the view model's Model, not the view model itself.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(EventMovieViewModel.OpenMovieCommand));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(EventMovieViewModel.Model));
            GestureRecognizers.Add(tap);
        }
    }
}
