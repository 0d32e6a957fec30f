/*
 * Keeps a page resource holding the split view width, 320 by default, shrunk when the page is
 * narrow.
 */
using System;

namespace Elvinia.Tickets.Views.Common
{
	public class SplitViewPage : FormsOrientationPage
	{
		public SplitViewPage()
		{
			Resources[SplitViewWidthKey] = SplitViewWidth;
		}

		protected override void OnOrientationChanged(double width, double height)
		{
			base.OnOrientationChanged(width, height);

			// Setting depending on the orientation
			double calculatedDetailsViewWidth = width - SplitViewWidth;
			// A 500-wide page leaves 180, so the resource becomes 180; at 800 wide it stays 320.
			Resources[SplitViewWidthKey] = Math.Min(SplitViewWidth, calculatedDetailsViewWidth);
		}

		const string SplitViewWidthKey = "SplitViewWidth";
		const int SplitViewWidth = 320;
		const int MinDetailsViewWidth = 320;
	}
}
