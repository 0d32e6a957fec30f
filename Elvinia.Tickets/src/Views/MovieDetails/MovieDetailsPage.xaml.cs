/*
 * Code-behind for the movie details page: it wires a header transition animation to the poster and
 * scroll views, hands the view model's filter command to the header view, sends the back button to
 * the view model, and shows more show times as scrolling nears the bottom.
 */
using BaseTools.Core.Utility;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.MovieDetails
{
    public partial class MovieDetailsPage
    {
        private readonly HeaderTransitionAnimation _headerTransitionAnimation;

        public MovieDetailsPage()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which assigns the named views passed here.
            _headerTransitionAnimation = new HeaderTransitionAnimation(PosterLargeView, PosterSmallView, MainScrollView);


            MainScrollView.Scrolled += MainScrollView_OnScrolled;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var viewModel = (MovieDetailsViewModel) BindingContext;

            MovieDetailsHeaderView.FilterChangedCommand = viewModel?.FilterChangedCommand;
        }

        protected override bool OnBackButtonPressed()
        {
            CommandHelper.InvokeSafe(((MovieDetailsViewModel) BindingContext).GoBackCommand);
            // Returning true stops the platform's default back navigation.
            return true;
        }

        private void MainScrollView_OnScrolled(object sender, ScrolledEventArgs args)
        {
            TryLoadMoreSessions(args);
        }

        private void TryLoadMoreSessions(ScrolledEventArgs args)
        {
            // With content 1000 high and a viewport 600 high, maxScrollY is 400, so a new chunk is
            // requested once ScrollY reaches 375.
            var maxScrollY = MainScrollView.ContentSize.Height - MainScrollView.Height;

            const int loadMoreThreshold = 25;

            if (showTimesView.IsVisible &&
                maxScrollY - loadMoreThreshold <= args.ScrollY)
            {
                showTimesView.ItemsControl.TryDisplayNewChunk();
            }
        }
    }
}
