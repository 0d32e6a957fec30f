/*
 * Page transition kinds, plus an interface that gives a page's transition type and duration.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Common
{
	public enum AnimationType
	{
		Default,
		SlideFromBottom
	}

	public interface IPageTransition
	{
		AnimationType Type { get; }

		double Duration { get; }
	}
}
