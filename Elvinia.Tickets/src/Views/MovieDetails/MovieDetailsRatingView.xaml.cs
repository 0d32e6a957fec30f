/*
 * A StackLayout view whose children are defined in its paired XAML.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.MovieDetails
{
    public partial class MovieDetailsRatingView : StackLayout
    {
        public MovieDetailsRatingView()
        {
            // Builds the XAML-defined children; they don't exist before this call.
            InitializeComponent();
        }
    }
}
