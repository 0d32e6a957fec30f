/*
 * Builds a collapsible movie-details block: tapping the content flips an expander, whose action
 * swaps a short label for a full one by opacity before expanding and back after collapsing. When
 * the full label's measured height fits within the maximum, the block is pinned to that height and
 * the expander, the short label and tapping are all dropped.
 */
using Elvinia.Tickets.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.MovieDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MovieDetailsTabDetailsView
    {
        /// <summary>
        /// Height cutoff in device-independent units; full text at or below it is shown without an
        /// expander.
        /// </summary>
        public const double DetailsViewMaxHeight = 96;

        public MovieDetailsTabDetailsView() : base()
        {
            InitializeComponent();

            var detailsTapGestureRecognizer = new TapGestureRecognizer();
            detailsTapGestureRecognizer.Tapped +=
                (sender, args) =>
                {
                    DetailsExpander.IsChecked = !DetailsExpander.IsChecked;
                };

            DetailsContentView.GestureRecognizers.Add(detailsTapGestureRecognizer);

            ExpanderAction.BeforeExpanding +=
                (sender, args) =>
                {
                    DetailsSmallLabel.Opacity = 0;
                    DetailsLargeLabel.Opacity = 1;
                };

            ExpanderAction.AfterCollapsed +=
                (sender, args) =>
                {
                    DetailsLargeLabel.Opacity = 0;
                    DetailsSmallLabel.Opacity = 1;
                };

            DetailsLargeLabel.SizeChanged +=
                (sender, args) =>
                {
                    var labelHeight = DetailsLargeLabel.Height;
                    
                    // For example, a 60-unit label pins the view at 60, while a 120-unit label
                    // keeps the expander.
                    if (labelHeight <= DetailsViewMaxHeight)
                    {
                        DetailsView.HeightRequest = labelHeight;

                        DetailsExpander.IsVisible = false;
                        DetailsSmallLabel.IsVisible = false;
                        DetailsLargeLabel.Opacity = 1;

                        // Taps would otherwise keep toggling the hidden expander.
                        DetailsContentView.GestureRecognizers.Remove(detailsTapGestureRecognizer);
                    }
                };
        }

        /// <summary>
        /// The cast throws if BindingContext holds a non-null object of another type.
        /// </summary>
        public MovieDetailsViewModel ViewModel => (MovieDetailsViewModel)BindingContext;
    }
}
