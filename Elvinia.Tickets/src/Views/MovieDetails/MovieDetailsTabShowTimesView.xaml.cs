/*
 * Grid view laid out by compiled XAML that exposes its inner show-times control through a
 * read-only property.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.MovieDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MovieDetailsTabShowTimesView : Grid
    {
        public MovieDetailsTabShowTimesView()
        {
            // Builds the XAML layout and assigns the itemsControl field that ItemsControl returns.
            InitializeComponent();
        }

        public MovieDetailsShowTimesView ItemsControl => itemsControl;
    }
}
