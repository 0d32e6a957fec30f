/*
 * Frame subclass whose content is built from its XAML markup by InitializeComponent.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.ViewCells
{
    public partial class CommentItemViewCell : Frame
    {
        public CommentItemViewCell()
        {
            InitializeComponent();
        }
    }
}
