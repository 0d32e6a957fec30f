/*
 * Page models that are told when their tab page appears or disappears.
 */
namespace Elvinia.Tickets.Views.Navigation
{
	public interface ITabPageModel
	{
		void OnTabPageAppeared();
		void OnTabPageDisappeared();
	}
}
