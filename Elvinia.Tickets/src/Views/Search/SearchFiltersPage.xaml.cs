/*
 * Routes back gestures on the search filters page to its view model. A finished backswipe calls
 * HandleBackNavigation, and the hardware back button runs GoBackCommand instead.
 */
using Elvinia.Tickets.ViewModels.Common;
using Elvinia.Tickets.ViewModels.Search;
using Elvinia.Tickets.Views.Common;
using FFImageLoading.Forms;
using CalendarPlugin;
using BaseTools.Core.Utility;

namespace Elvinia.Tickets.Views.Search
{
    public partial class SearchFiltersPage : IPageBackswipe
    {
        /// <summary>
        /// A null BindingContext yields null, which the ?. calls below skip; a BindingContext of
        /// any other type makes the cast throw.
        /// </summary>
        private SearchFiltersPageViewModel ViewModel => (SearchFiltersPageViewModel)BindingContext;

        public SearchFiltersPage()
        {
            InitializeComponent();
        }

        public bool GetIsBackswipeEnabled()
        {
            return true;
        }

        public void OnBackswipeFinished()
        {
            ViewModel?.HandleBackNavigation();
        }

        protected override bool OnBackButtonPressed()
        {
            var goBackCommand = ViewModel?.GoBackCommand;
            if (goBackCommand != null)
            {
                // Runs the command through CommandHelper.InvokeSafe with a null parameter.
                CommandHelper.InvokeSafe(goBackCommand, null);
            }
            // Returning true stops the platform's default back navigation, even when there is no
            // command, so leaving the page is up to the view model.
            return true;
        }
    }
}
