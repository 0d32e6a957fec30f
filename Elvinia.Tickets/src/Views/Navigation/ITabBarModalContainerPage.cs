/*
 * Tab bar containers that can show a modal page asynchronously.
 */
using System.Threading.Tasks;

namespace Elvinia.Tickets.Views.Navigation
{
	public interface ITabBarModalContainerPage
	{
		Task ShowModalPage();
	}
}
