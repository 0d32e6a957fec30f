/*
 * Code-behind for an AbsoluteLayout whose XAML is compiled at build time and loaded by its
 * constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MovieTrailerItemViewCell : AbsoluteLayout
    {
        public MovieTrailerItemViewCell()
        {
            // Builds the XAML-declared children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
