/*
 * Shows movie details on tablets, tying the poster header animation to the main scroll view and
 * loading more show times as scrolling nears the bottom. The header gets the view model's filter
 * command whenever the binding context changes.
 */
using BaseTools.Core.Utility;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.Views.Common;
using Elvinia.Tickets.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.MovieDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MovieDetailsTabletPage : SplitViewPage
    {
        private HeaderTransitionAnimation _headerTransitionManager;

        public MovieDetailsTabletPage()
        {
            InitializeComponent();

            _headerTransitionManager = new HeaderTransitionAnimation(PosterLargeView, PosterSmallView, MainScrollView);
            MainScrollView.Scrolled += MainScrollView_OnScrolled;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The null-conditional gives the header a null command when the binding context is
            // cleared.
            MovieDetailsHeaderView.FilterChangedCommand = ((MovieDetailsViewModel) BindingContext)?.FilterChangedCommand;
        }

        protected override bool OnBackButtonPressed()
        {
            ((MovieDetailsViewModel) BindingContext).GoBackCommand.InvokeSafe(null);

            // Returning true stops the platform's own back navigation, leaving it to the view
            // model's command.
            return true;
        }

        private void MainScrollView_OnScrolled(object sender, ScrolledEventArgs args)
        {
            // Fires within 25 units of the bottom: content 2000 high in an 800-high view triggers
            // once ScrollY reaches 1175.
            if (MainScrollView.ContentSize.Height - MainScrollView.Height - 25.0 <= args.ScrollY)
            {
                showTimesView.TryDisplayNewChunk();
            }
        }
    }
}
