/*
 * Watchlist page that sends the hardware back button to its view model's GoBackCommand instead of
 * default navigation.
 */
using BaseTools.Core.Utility;
using Elvinia.Tickets.ViewModels;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views
{
    public partial class WatchlistPage
    {

        #region Init

        public WatchlistPage()
        {
            InitializeComponent();
        }

        #endregion

        #region Bases

        protected override bool OnBackButtonPressed()
        {
            ((WatchlistViewModel)BindingContext).GoBackCommand.InvokeSafe();
            // Returning true marks the press handled, so Xamarin.Forms does not pop the page
            // itself; the cast above requires a WatchlistViewModel binding context.
            return true;
        }

        #endregion
    }
}
