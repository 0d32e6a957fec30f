/*
 * Content page exposing an empty, overridable hook for orientation changes.
 */
using Elvinia.Tickets.Models;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Common
{
	public class OrientationPage : ContentPage
	{
		public virtual void OnOrientationChanged(Orientation orientation)
		{

		}
	}
}
