/*
 * A Grid whose layout comes from its companion XAML, compiled at build time.
 */
namespace Elvinia.Tickets.Views.SeatPlan
{
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SeatsLegendView : Grid
	{
		public SeatsLegendView()
		{
			// Builds the children declared in XAML into this grid.
			InitializeComponent();
		}
	}
}
