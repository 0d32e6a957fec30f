/*
 * Xamarin.Forms page that exposes its XAML-built list view so callers can configure it.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    public partial class PickerModal : ContentPage
    {
        /// <summary>
        /// Returns null until InitializeComponent has run, because the XAML loader assigns
        /// ItemsListView.
        /// </summary>
        public ListView ListView => ItemsListView;
        
        public PickerModal() { 
            InitializeComponent();
        }
    }
}
