/*
 * Code-behind for a Grid view whose layout is built from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.EventDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PosterSmallView : Grid
    {
        public PosterSmallView()
        {
            // Creates the children declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
