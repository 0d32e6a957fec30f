/*
 * Turns each change in the page's allocated size into a call to an overridable hook that receives
 * the new width and height.
 */
using System;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Common
{
    public class FormsOrientationPage : ContentPage
    {
		public double _width;
		public double _height;
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// Repeated allocations of the same size skip the hook.
			if(Math.Abs(_width  - width) > double.Epsilon || Math.Abs(_height - height) > double.Epsilon)
			{
				_width = width;
				_height = height;
				OnOrientationChanged(_width, _height);
			}
		}

		protected virtual void OnOrientationChanged(double width, double height)
		{
		}
	}
}
