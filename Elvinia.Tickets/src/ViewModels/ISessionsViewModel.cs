/*
 * Sessions view model: set up from movie parameters, react to filter changes, restore all-day
 * mode, load when empty, and reload.
 */
using Elvinia.Tickets.Data.Models.Parameters;

using System.Threading.Tasks;

namespace Elvinia.Tickets.ViewModels
{
	public interface ISessionsViewModel
	{
		void Init(MovieDetailsParameters parameters);

		void OnSimpleFiltersChanged();

		bool TryRestoreAllDayMode();

		Task LoadIfEmpty();

		Task Reload();
	}
}
