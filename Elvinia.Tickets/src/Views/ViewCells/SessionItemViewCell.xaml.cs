/*
 * A Grid subclass whose constructor only builds its layout from the paired XAML file.
 */
namespace Elvinia.Tickets.Views.ViewCells
{
    using Xamarin.Forms;

    public partial class SessionItemViewCell : Grid
    {
        public SessionItemViewCell()
        {
            // Builds the child views declared in XAML; without it the grid stays empty.
            this.InitializeComponent();
        }
    }
}
