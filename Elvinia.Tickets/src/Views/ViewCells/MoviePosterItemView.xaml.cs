/*
 * Code-behind for an AbsoluteLayout whose content is declared in XAML.
 */
using Elvinia.Tickets.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.ViewCells
{
    public partial class MoviePosterItemView : AbsoluteLayout
    {
        public MoviePosterItemView()
        {
            // Builds the children declared in the paired XAML; without this call the layout stays
            // empty.
            InitializeComponent();
        }
    }
}
