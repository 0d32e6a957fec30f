/*
 * Keeps the list scrolled to its last item when saving becomes possible, but only if that item was
 * on screen. The item visibility handlers set or clear a flag, and the CanSaveChanged handler
 * reads it. All three handlers are attached in OnAppearing and detached in OnDisappearing, so the
 * flag only changes while the page is shown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BaseTools.XamarinForms.UI;
using BaseTools.XamarinForms.UI.Extensions;
using Elvinia.Tickets.ViewModels;
using Elvinia.Tickets.Views.Controls;
using Elvinia.Tickets.Views.ViewCells;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views
{
    public partial class LocalitySelectionPage : ContentPage
    {
        /// <summary>
        /// True once the last item has appeared and until it disappears; false at start, so no
        /// scroll happens before that row is seen.
        /// </summary>
        bool _needScrollToLastItem = false;
        public LocalitySelectionViewModel ViewModel => (LocalitySelectionViewModel)BindingContext;

        public LocalitySelectionPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each subscription is removed in OnDisappearing, so repeated appearances do not stack
            // handlers.
            localityListView.ItemAppearing += this.OnItemAppearing;
            localityListView.ItemDisappearing += this.OnItemDisappearing;
            Console.WriteLine($"{ViewModel.Items.Count}");
            ViewModel.CanSaveChanged += OnCanSaveChanged;

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            localityListView.ItemAppearing -= this.OnItemAppearing;
            localityListView.ItemDisappearing -= this.OnItemDisappearing;
            ViewModel.CanSaveChanged -= OnCanSaveChanged;
        }

        private void OnItemAppearing(Object sender, ItemVisibilityEventArgs e)
        {
            int current = ViewModel.Items.IndexOf((LocalityItemViewModel)e.Item);
            int last = ViewModel.Items.Count;
            Console.WriteLine($"{last}");
            // With 5 items, index 4 sets the flag; an item not found gives -1 and never does.
            if (current >= ViewModel.Items.Count - 1)
            {
                _needScrollToLastItem = true;
            }

        }
        private void OnItemDisappearing(Object sender, ItemVisibilityEventArgs e)
        {
            if (ViewModel.Items.IndexOf((LocalityItemViewModel)e.Item) == ViewModel.Items.Count - 1)
            {
                _needScrollToLastItem = false;
            }
        }

        private async void OnCanSaveChanged(object sender, Boolean canSave)
        {
            // Scrolls only when saving just became possible and the last row was visible, waiting
            // 100 ms before centering it.
            if (canSave && _needScrollToLastItem)
            {
                await Task.Delay(100);
                localityListView.ScrollTo(ViewModel.Items.Last(), ScrollToPosition.Center, true);
            }
          

        }


    }
}
