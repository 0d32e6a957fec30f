/*
 * Page shown with a 300 ms slide-from-bottom transition and with back swipe turned off. On
 * tablets, the Container padding is set from the device orientation when the page is built and
 * again on each orientation change, both through GetContainerPadding.
 */
using Elvinia.Tickets.Views.Common;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.Models;
using Xamarin.Forms;
using BaseTools.Core.DI;

namespace Elvinia.Tickets.Views.Order
{
	public partial class ConfirmEmailPage : OrientationPage, IPageTransition, IPageBackswipe
	{
		/// <summary>
		/// Tablet-only paddings that differ only in the top inset, 16 versus 150.
		/// </summary>
		private readonly Thickness TabletContainerPortraitPadding = new Thickness(16, 16, 16, 32);
		private readonly Thickness TabletContainerLandscapePadding = new Thickness(16, 150, 16, 32);

		public ConfirmEmailPage()
		{
			InitializeComponent();

			if (Device.Idiom == TargetIdiom.Tablet)
			{
				// Resolved only on tablets, to read the orientation at creation.
				var deviceService = ServiceFactory.Instance.Resolve<IDeviceService>();
				Container.Padding = GetContainerPadding(deviceService.CurrentOrientation);
			}
		}

		public AnimationType Type => AnimationType.SlideFromBottom;

		public double Duration => 300;

		public bool GetIsBackswipeEnabled()
		{
			return false;
		}

		/// <summary>
		/// Left empty because GetIsBackswipeEnabled always reports false.
		/// </summary>
		public void OnBackswipeFinished()
		{
		}

		public override void OnOrientationChanged(Orientation orientation)
		{
			// On phones, Container keeps whatever padding it already has.
			if (Device.Idiom == TargetIdiom.Tablet)
			{
				Container.Padding = GetContainerPadding(orientation);
			}
		}

		private Thickness GetContainerPadding(Orientation orientation)
		{
			return orientation == Orientation.Landscape
				? TabletContainerPortraitPadding
				: TabletContainerLandscapePadding;
		}
	}
}
