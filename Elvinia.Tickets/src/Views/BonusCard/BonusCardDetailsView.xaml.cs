/*
 * Code-behind for a XAML view compiled at build time; its constructor only loads the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.BonusCard;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class BonusCardDetailsView
{
    public BonusCardDetailsView()
    {
        // Builds the XAML-declared elements; named element fields stay null until this runs.
        InitializeComponent();
    }
}
