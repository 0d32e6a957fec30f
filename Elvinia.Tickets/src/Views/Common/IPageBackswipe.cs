/*
 * Pages report whether back swipe is enabled and are told when a back swipe finishes.
 */
namespace Elvinia.Tickets.Views.Common
{
	public interface IPageBackswipe
	{
		bool GetIsBackswipeEnabled();
		void OnBackswipeFinished();
	}
}
