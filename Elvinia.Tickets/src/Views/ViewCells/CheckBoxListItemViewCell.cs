/*
 * Defines a view cell whose constructor builds its layout via InitializeComponent.
 */
namespace Elvinia.Tickets.Views.ViewCells
{
    public partial class CheckBoxListItemViewCell : ExtendedViewCell
    {
        public CheckBoxListItemViewCell()
        {
            InitializeComponent();
        }
    }
}
