/*
 * Code-behind of an ExtendedViewCell whose content is defined in compiled XAML.
 */
using BaseTools.XamarinForms.UI.Effects;
using BaseTools.XamarinForms.UI.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CityViewCell : ExtendedViewCell
    {
        public CityViewCell()
        {
            // Builds the XAML-defined content, the only work done on construction.
            InitializeComponent();
        }
    }
}
