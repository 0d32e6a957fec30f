/*
 * Code-behind of a Frame whose layout lives in compiled XAML; construction only loads that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CinemaSessionItemViewCell : Frame
    {
        public CinemaSessionItemViewCell()
        {
            InitializeComponent();
        }
    }
}
