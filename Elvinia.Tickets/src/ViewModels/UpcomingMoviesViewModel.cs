/*
 * Upcoming tab: after the filters finish initializing, it loads movies for the selected month and
 * passes no location. It keeps the base filter check, so each month command reloads it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using FreshMvvm;

namespace Elvinia.Tickets.ViewModels
{
    public class UpcomingMoviesViewModel : MoviesTabViewModel
    {
        public UpcomingMoviesViewModel(MoviesViewModel owner, IAccountService accountService) : base(owner, accountService)
        {
            Title = StringResources.Movies_Upcoming;
        }

        public override async Task<ICollection<Movie>> PerformRequest(CollectionRequestSettings request)
        {
            await Owner.Filters.WaitWhenInitialized();
            var selectedDate = Owner.Filters.SelectedMovieMonth?.Date;
            // A null month is passed through unchanged, together with a null location.
            return await AccountService.GetMoviesUpcoming(null, selectedDate);
        }
    }
}
