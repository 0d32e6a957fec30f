/*
 * Code-behind for a Xamarin.Forms page that loads its XAML layout and clears the search term when
 * the clear icon is clicked.
 */
using System;
using Elvinia.Tickets.ViewModels.Search;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Search
{
  public partial class SearchPage
  {
    public SearchPage()
    {
      InitializeComponent();
    }

    #region Event Handlers

    /// <summary>
    /// The cast throws InvalidCastException unless BindingContext is a SearchViewModel.
    /// </summary>
    private void OnClearIconClicked(object sender, EventArgs e)
    {
      ((SearchViewModel)BindingContext).AdvancedSearchFilters.SearchTerm = string.Empty;
    }

    #endregion
  }
}
