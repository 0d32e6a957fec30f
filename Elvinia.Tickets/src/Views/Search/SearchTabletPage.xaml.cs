/*
 * Tablet search page on a split-view layout; tapping the clear icon empties the search term in the
 * bound view model's filters.
 */
using System;
using Elvinia.Tickets.ViewModels.Search;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Search
{
    public partial class SearchTabletPage : Common.SplitViewPage
    {
        public SearchTabletPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assumes the BindingContext is a SearchViewModel; any other non-null context makes the
        /// cast throw.
        /// </summary>
        private void OnClearIconClicked(object sender, EventArgs e)
        {
            ((SearchViewModel)BindingContext).AdvancedSearchFilters.SearchTerm = string.Empty;
        }
    }
}
