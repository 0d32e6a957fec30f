/*
 * On tablets, sets the page Container's padding to one of two fixed thicknesses, picked from the
 * orientation at construction and on each change; other idioms keep the markup padding.
 */
using BaseTools.Core.DI;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Login
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ForgotPasswordPage : OrientationPage
	{
		protected readonly Thickness TabletContainerPortraitPadding = new Thickness(16, 16, 16, 32);
		protected readonly Thickness TabletContainerLandscapePadding = new Thickness(16, 150, 16, 32);

		public ForgotPasswordPage()
		{
			InitializeComponent();

			if (Device.Idiom == TargetIdiom.Tablet)
			{
				// Before any change event arrives, the starting orientation comes from the
				// resolved device service.
				var deviceService = ServiceFactory.Instance.Resolve<IDeviceService>();
				Container.Padding = GetContainerPadding(deviceService.CurrentOrientation);
			}
		}

		public override void OnOrientationChanged(Orientation orientation)
		{
			if (Device.Idiom == TargetIdiom.Tablet)
			{
				Container.Padding = GetContainerPadding(orientation);
			}
		}

		/// <summary>
		/// Example: Landscape yields the 16-top portrait padding; Portrait, or any non-Landscape
		/// value, yields the 150-top landscape padding.
		/// </summary>
		private Thickness GetContainerPadding(Orientation orientation)
		{
			// We need to switch it because it is called when orientation is already changed
			if (orientation != Orientation.Landscape)
			{
				return TabletContainerLandscapePadding;
			}

			return TabletContainerPortraitPadding;
		}
	}
}
