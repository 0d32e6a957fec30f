/*
 * Tablet split-view event details page that loads its XAML and ties both poster views to the main
 * scroll view with a header transition animation.
 */
using Elvinia.Tickets.Views.Common;
using Elvinia.Tickets.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.EventDetails
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EventDetailsTabletPage : SplitViewPage
	{
		private readonly HeaderTransitionAnimation _headerAnimation;

		public EventDetailsTabletPage()
		{
			InitializeComponent();
			// This must follow InitializeComponent, which assigns the XAML-named views; before it
			// they are still null.
			_headerAnimation = new HeaderTransitionAnimation(PosterLargeView, this.PosterSmallView, MainScrollView);
		}

	}

}
