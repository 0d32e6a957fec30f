/*
 * Code-behind for a XAML page derived from SplitViewPage; its constructor only loads the markup.
 */
using Elvinia.Tickets.Views.Common;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.BonusCard
{
    public partial class BonusCardTabletPage : SplitViewPage
    {
        public BonusCardTabletPage()
        {
            // Builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
