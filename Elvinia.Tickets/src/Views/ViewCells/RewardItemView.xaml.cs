/*
 * Code-behind for a Frame whose content is defined in XAML markup.
 */
using Elvinia.Tickets.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.ViewCells {
    public partial class RewardItemView : Frame {
        public RewardItemView () {
            // Loads the XAML-declared child elements; without this call the frame stays empty.
            InitializeComponent ();
        }
    }
}
