/*
 * Configures the cinema list page: it gives the list per-item weight and height functions, sets
 * its scroll chunk size once the panel has a real size, and on each binding context change points
 * both pickers at the view model's filter command and keeps the newest date in view.
 */
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.Views.ViewCells;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CinemasPage : ContentPage
    {
        public CinemasPage()
        {
            InitializeComponent();

            // Weight is the movie count plus 6, so a cinema with 3 movies weighs 9, and one with
            // no model or movies weighs 6.
            cinemasList.WeightMeasuringFunc = obj => (((CinemasItemViewModel)obj).Model?.Movies?.Count ?? 0) + 6;
            cinemasList.ScrollableSizeMeasuringFunc = obj => (((CinemasItemViewModel)obj).Model?.Movies?.Count ?? 0) == 0 ? CinemaMoviesViewCell.EmptyItemHeight : CinemaMoviesViewCell.ItemWithMoviesHeight;

            collectionPanel.SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Layout can report zero sizes before the panel is measured; those passes are ignored.
            if (collectionPanel.Height > 0 && collectionPanel.Width > 0)
            {
                // For example, a panel height of 600 gives a minimum chunk size of 1020.
                cinemasList.MinChunkScrollableSize = collectionPanel.Height + 420;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var viewModel = (CinemasViewModel)BindingContext;

            if (viewModel != null)
            {
                // On any change to the date items, the last date is scrolled into view in the date
                // picker's popup list.
                viewModel.Filters.Dates.DateItems.CollectionChanged += (sender, args) => {
                    var lastItem = viewModel.Filters.Dates.DateItems.LastOrDefault();
                    if (lastItem != null)
                    {
                        DatePicker.PopupListView.ScrollTo(lastItem, position: ScrollToPosition.MakeVisible, animated: true);
                    }
                };
            }

            // With a null binding context, both pickers lose their command.
            LocationPicker.Command = viewModel?.FilterChangedCommand;
            DatePicker.Command = viewModel?.FilterChangedCommand;
        }
    }
}
