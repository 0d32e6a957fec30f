/*
 * Code-behind for a Grid whose child layout is defined in XAML.
 */
namespace Elvinia.Tickets.Views.MovieDetails
{
    public partial class PosterSmallView : Xamarin.Forms.Grid
    {
        public PosterSmallView()
        {
            // Builds the XAML-declared children; without this call the grid stays empty.
            InitializeComponent();
        }
    }
}
