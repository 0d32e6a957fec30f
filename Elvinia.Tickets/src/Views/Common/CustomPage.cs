/*
 * Content page that records its current orientation, notifies subscribers, and offers empty pause
 * and resume hooks to override.
 */
using System;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Common
{
	public class CustomPage : ContentPage
	{
		public enum PageOrientation
		{
			Portrait,
			Landscape
		}

		public event EventHandler<PageOrientation> OrientationChanged;
		public PageOrientation Orientation { get; private set; }

		public virtual void OnPause()
		{
		}

		public virtual void OnResume()
		{
		}

		internal void OnOrientationChanged(PageOrientation orientation)
		{
			// Set before invoking so handlers see the new Orientation.
			Orientation = orientation;
			OrientationChanged?.Invoke(this, orientation);
		}
	}
}
