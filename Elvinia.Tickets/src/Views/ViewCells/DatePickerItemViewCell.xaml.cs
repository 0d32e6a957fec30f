/*
 * A list cell derived from ExtendedViewCell, with its layout in XAML compiled at build time.
 */
using Elvinia.Tickets.Models;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;


namespace Elvinia.Tickets.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatePickerItemViewCell : ExtendedViewCell
    {
        public DatePickerItemViewCell()
        {
            // Builds the XAML-declared content, so named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
