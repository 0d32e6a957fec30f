/*
 * Code-behind for a view cell whose XAML layout is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoriteCinemaItemViewCell : ExtendedViewCell
    {
        public FavoriteCinemaItemViewCell()
        {
            // The cell's XAML-defined controls exist only after this call.
            InitializeComponent();
        }
    }
}
