/*
 * Builds a XAML-defined page and applies the default link animation to its LinkSpan element.
 */
using Elvinia.Tickets.Helpers;
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Info
{
    public partial class InfoHelpPage : ContentPage
    {
        public InfoHelpPage()
        {
            InitializeComponent();

            // Runs after InitializeComponent, which assigns LinkSpan from the XAML; before that
            // call the field is null.
            LinkHelper.SetLinkAnimation(LinkSpan, LinkHelper.DefaultAnimation);
        }
    }
}
